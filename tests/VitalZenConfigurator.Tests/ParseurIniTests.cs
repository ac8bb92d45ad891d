/*
 * Checks ParseurIni by comparing GetDatas with the exact expected text, so line order, blank
 * lines, comments and CRLF joins all count. One test merges directory keys from an old file into a
 * new one. The other adds a missing key and a missing section, then reads them back.
 */
using System;
using System.Collections.Generic;
using Gallefen;
using Xunit;

namespace VitalZenConfigurator.Tests
{
    public class ParseurIniTests
    {
        [Fact]
        public void InstallPyxMergeKeepsOldDirectoriesAndTheRestOfTheNewText()
        {
            string nouveau = "; Pyxvital 1.40\r\n[Général]\r\nNumero_FSE_debut=1\r\n\r\n[Répertoires]\r\nInterface=c:\\pyxvital\\Interf\r\nTables=c:\\pyxvital\\Tables\r\nFse=c:\\pyxvital\\Fse\r\n\r\n[Lecteur]\r\nPort=COM1\r\n";
            // The old text has an upper-case section name and a spaced key, so matching must
            // ignore case and the value must be trimmed. Its empty Tables value must not overwrite
            // the new value.
            string ancien = "[RÉPERTOIRES]\r\ninterface = d:\\vz\\Interf\r\nTables=\r\n";

            ParseurIni pis_new = new ParseurIni();
            pis_new.Load(nouveau);
            ParseurIni pis_old = new ParseurIni();
            pis_old.Load(ancien);
            foreach (string cle in new string[] { "Interface", "Tables", "Fse" })
            {
                // Interface is found and replaced after its '='. Tables reads as "" and
                // SetValueNotEmpty skips it. Fse has no old key, so GetValue throws, the exception
                // is swallowed and the new line stays.
                try { pis_new.SetValueNotEmpty("Répertoires", cle, pis_old.GetValue("Répertoires", cle)); }
                catch (Exception) { }
            }

            Assert.Equal(nouveau.Replace("c:\\pyxvital\\Interf", "d:\\vz\\Interf"), pis_new.GetDatas());
        }

        [Fact]
        public void MissingKeyOrSectionIsAddedAndReadingItThrows()
        {
            ParseurIni pis = new ParseurIni();
            pis.Load("[Répertoires]\r\nInterface=c:\\pyxvital\\Interf\r\n\r\n[Lecteur]\r\nPort=COM1\r\n");

            Assert.Throws<KeyNotFoundException>(() => pis.GetValue("Répertoires", "CV"));
            Assert.Throws<KeyNotFoundException>(() => pis.GetValue("Internet", "Port"));

            // CV goes in before the blank line that ends [Répertoires]. [Internet] goes in after
            // "Port=COM1" but before the empty last line, which keeps the trailing CRLF.
            pis.SetValueNotEmpty("Répertoires", "CV", "c:\\pyxvital\\CV");
            pis.SetValueNotEmpty("Internet", "Port", "25");

            Assert.Equal("[Répertoires]\r\nInterface=c:\\pyxvital\\Interf\r\nCV=c:\\pyxvital\\CV\r\n\r\n[Lecteur]\r\nPort=COM1\r\n[Internet]\r\nPort=25\r\n", pis.GetDatas());
            // The lower-case section and key still find the value, because lookups use
            // OrdinalIgnoreCase.
            Assert.Equal("c:\\pyxvital\\CV", pis.GetValue("répertoires", "cv"));
        }
    }
}
