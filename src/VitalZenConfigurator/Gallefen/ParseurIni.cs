using System;
using System.Collections.Generic;

namespace Gallefen
{
    /// <summary>
    /// Lecture et modification d'un texte INI, les lignes qui ne sont pas touchées restant telles quelles
    /// </summary>
    public class ParseurIni
    {
        private List<string> m_lignes = new List<string>();

        /// <summary>
        /// Charge le texte INI
        /// </summary>
        public void Load(string datas)
        {
            // CRLF becomes LF before splitting, so no line keeps a trailing \r. GetDatas joins
            // with CRLF, so lone LF breaks come back as CRLF. A text ending in a break gives a
            // last empty line, which keeps that break on output.
            m_lignes = new List<string>(datas.Replace("\r\n", "\n").Split('\n'));
        }

        /// <summary>
        /// Valeur de la clé, exception si la section ou la clé manque
        /// </summary>
        public string GetValue(string section, string key)
        {
            int debut = ChercherSection(section);
            if (debut < 0)
            {
                throw new KeyNotFoundException("Section [" + section + "] absente");
            }
            int ligne = ChercherCle(debut, key);
            if (ligne < 0)
            {
                throw new KeyNotFoundException("Clé " + key + " absente de [" + section + "]");
            }
            // The value is all text after the first '=', trimmed: "interface = d:\vz" gives
            // "d:\vz".
            return m_lignes[ligne].Substring(m_lignes[ligne].IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// Ecrit la valeur si elle n'est pas vide, en ajoutant la clé ou la section au besoin
        /// </summary>
        public void SetValueNotEmpty(string section, string key, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            int debut = ChercherSection(section);
            if (debut < 0)
            {
                // A new section goes after the last non-empty line of the text, so trailing blank
                // lines stay at the end.
                int fin = DerniereLigne(-1, m_lignes.Count);
                m_lignes.Insert(fin, "[" + section + "]");
                m_lignes.Insert(fin + 1, key + "=" + value);
                return;
            }
            int ligne = ChercherCle(debut, key);
            if (ligne < 0)
            {
                // A new key goes after the last non-empty line of its section, ahead of the blank
                // lines before the next header.
                m_lignes.Insert(DerniereLigne(debut, FinSection(debut)), key + "=" + value);
            }
            else
            {
                // Only the text after '=' is replaced, so the key's spelling and spacing are kept.
                m_lignes[ligne] = m_lignes[ligne].Substring(0, m_lignes[ligne].IndexOf('=') + 1) + value;
            }
        }

        /// <summary>
        /// Le texte INI entier
        /// </summary>
        public string GetDatas()
        {
            return string.Join("\r\n", m_lignes);
        }

        private static string NomSection(string ligne)
        {
            string l = ligne.Trim();
            if (l.StartsWith("[") && l.EndsWith("]"))
            {
                return l.Substring(1, l.Length - 2).Trim();
            }
            return null;
        }

        private int ChercherSection(string section)
        {
            // Names match ignoring case and surrounding spaces. If a section appears twice, the
            // first one wins.
            return m_lignes.FindIndex(l => string.Equals(NomSection(l), section, StringComparison.OrdinalIgnoreCase));
        }

        private int FinSection(int debut)
        {
            int fin = debut + 1;
            while (fin < m_lignes.Count && NomSection(m_lignes[fin]) == null)
            {
                fin++;
            }
            return fin;
        }

        private int ChercherCle(int debut, string key)
        {
            int fin = FinSection(debut);
            for (int i = debut + 1; i < fin; i++)
            {
                int egal = m_lignes[i].IndexOf('=');
                // egal > 0 skips lines that start with '='. Lines starting with ';' are comments
                // even when they hold '='.
                if (egal > 0 && !m_lignes[i].TrimStart().StartsWith(";") && string.Equals(m_lignes[i].Substring(0, egal).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Position qui suit la dernière ligne non vide entre debut et fin
        /// </summary>
        private int DerniereLigne(int debut, int fin)
        {
            // fin never drops below debut + 1. With debut = -1, a blank text gives 0.
            while (fin - 1 > debut && m_lignes[fin - 1].Trim().Length == 0)
            {
                fin--;
            }
            return fin;
        }
    }
}
