/*
 * Prepares a Windows machine for a local service and for a program kept under the hard-coded
 * folder c:\pyxvital. The constructor grants HTTP namespace reservations for the service's
 * configured URLs, registers a custom URL protocol handler and unpacks one archive into the
 * install folder. The deploy button unpacks a second archive, runs its silent setup and carries
 * directory settings from the previous ini file into the new one. The next button steps through
 * mail pages until m_currPrat reaches m_nbPrat, writing one Internet.par section per page, then
 * rewrites a starting counter in the ini and ends on a restart-or-quit page. Exceptions are passed
 * to ErrorManagerOnInstall rather than shown or rethrown.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.Diagnostics;
using System.Threading;
using HttpNamespaceManager.Lib.AccessControl;

using HttpNamespaceManager.Lib;
namespace VitalZenConfigurator
{
    /// <summary>
    /// Logique d'interaction pour MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
       
        #region fields

        /// <summary>
        /// Process started by LirePS, kept so that a later call reuses it while it is still running
        /// instead of launching a second copy.
        /// </summary>
        private Process m_proc = null;

        private string m_ErrorDatas = "";
        /// <summary>
        /// m_nbPrat is the number of mail pages and m_currPrat the index of the current one;
        /// m_nbPoste and m_currPoste feed the counter split in nextBtn_Click.
        /// </summary>
        private int m_nbPrat = 1;
        private int m_nbPoste = 1;
        private int m_currPrat = 0;
        private int m_currPoste = 0;
        private string m_installFolder = "";
        private bool m_preconf = false;
        /// <summary>
        /// Ids appended by LirePS in call order; nextBtn_Click indexes this list with m_currPrat to
        /// name each Internet.par section.
        /// </summary>
        private List<string> m_ADELIES = new List<string>();

        /// <summary>
        /// Relative paths copied with overwrite from the extracted setup folder into c:\pyxvital
        /// after the ini merge; one of them sits in a subfolder, which must already exist at the
        /// target.
        /// </summary>
        private string[] m_FilesMerge = {"DMTbody.txt","DMTenv.txt","HRall.txt","HRenv.txt","lcc.dll","Pyxclient.dll","Pyxcomclient.exe","Certificats\\RootcertC_TLSi.pem","PyxPat.dll"};

        #endregion fields
        /// <summary>
        /// Constructeur
        /// </summary>
        public MainWindow()
        {
            // Outer catch: an exception that no inner block handles, such as a missing
            // minipyx.zip, stops the remaining steps and is only logged, so the window still
            // opens.
            try
            {
                InitializeComponent();


                FileInfo fileInfo = new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
                m_installFolder = fileInfo.DirectoryName;
                 // The fixed folder replaces the directory just read, so extraction and the
                 // registry command use it, while the service config is still looked up next to
                 // the running assembly. Its trailing backslash plus the "\\" prefixes used below
                 // give doubled separators, which Windows path handling accepts.
                 m_installFolder = "C:\\Program Files (x86)\\Taltador SAS\\VitalZen\\";
                string LocationFile = fileInfo.DirectoryName + "\\VitalZenService.exe";

                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(LocationFile + ".config");
                    XmlNode node = doc.SelectSingleNode("//appSettings/add[@key='URLS']");
                    string[] urlList = node.Attributes["value"].InnerText.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);


                    HttpApi httpApi = new HttpApi();

                    SecurityIdentity identity = null;

                    // Identities are tried in order: the well-known world SID, which does not
                    // depend on the system language, then account names as spelled on French and
                    // English systems. Each failure is swallowed so that the next one is tried,
                    // and if all of them fail no reservation is touched.
                    try { identity = SecurityIdentity.SecurityIdentityFromWellKnownSid(WELL_KNOWN_SID_TYPE.WinWorldSid); }
                    catch (Exception){}

                    if (identity == null)
                    {
                        try {identity = SecurityIdentity.SecurityIdentityFromName("Tout le monde"); }
                        catch (Exception) { }

                        if (identity == null)
                        {
                            try {identity = SecurityIdentity.SecurityIdentityFromName("AUTORITE NT\\SERVICE RÉSEAU"); }
                            catch (Exception) { }

                            if (identity == null)
                            {
                                try {identity = SecurityIdentity.SecurityIdentityFromName("NT Authority\\Network Service"); }
                                catch (Exception) { }
                            }

                        }
                    }

                    if (identity != null)
                    {

                        // All existing reservations are read once, keyed by URL. Matching below is
                        // exact string equality, so a prefix that differs in case or trailing
                        // slash counts as absent.
                        Dictionary<string, SecurityDescriptor> acls = httpApi.QueryHttpNamespaceAcls();

                        foreach (string url in urlList)
                        {
                            bool urlFound = false;
                            foreach (KeyValuePair<string, SecurityDescriptor> kvp in acls)
                            {
                                if (kvp.Key == url)
                                {
                                    foreach (AccessControlEntry ace in kvp.Value.DACL)
                                    {
                                        // Only allow-entries for the chosen identity are
                                        // considered. Any rights value other than exactly
                                        // GenericWrite gets GenericWrite added, and the whole
                                        // descriptor is written back for that URL.
                                        if (ace.AceType == AceType.AccessAllowed && ace.AccountSID == identity)
                                        {
                                            if (ace.Rights != AceRights.GenericWrite)
                                            {
                                                ace.Add(AceRights.GenericWrite);
                                                try { httpApi.SetHttpNamespaceAcl(url, kvp.Value); }
                                                catch (Exception er){ ErrorManagerOnInstall.Instance.SetException(er); }
                                            }
                                            urlFound = true;
                                        }
                                    }
                                    // A URL already present in the table counts as found even when
                                    // no entry matched the identity, so no new reservation is
                                    // created for it.
                                    urlFound = true;
                                }
                            }

                            if (!urlFound)
                            {
                                try
                                {
                                    // A new reservation holds a single allow-entry that grants
                                    // GenericWrite to the chosen identity.
                                    SecurityDescriptor descriptor = new SecurityDescriptor();
                                    descriptor.DACL = new AccessControlList();
                                    AccessControlEntry accessControlEntry = new AccessControlEntry(identity);
                                    accessControlEntry.AceType = AceType.AccessAllowed;
                                    accessControlEntry.Add(AceRights.GenericWrite);
                                    descriptor.DACL.Add(accessControlEntry);

                                    httpApi.SetHttpNamespaceAcl(url, descriptor);
                                }
                                catch (Exception ex) {
                                    // A failure whose message contains the French "already
                                    // existing" text is treated as a reservation that already
                                    // exists and is not logged; any other failure is wrapped and
                                    // logged.
                                    if (!ex.Message.Contains("déjà existant"))
                                        ErrorManagerOnInstall.Instance.SetException(new Exception("Error Adding ACL", ex));                                        
                                }
                            }
                        }
                    }
                }
                catch (Exception er)
                {
                    ErrorManagerOnInstall.Instance.SetException(er);
                }
                try
                {
                    // Opens HKCR\wvz for writing. The protocol key is built only when it is
                    // missing, so an existing registration is left as it is. Writing under HKCR
                    // needs administrator rights, and a failure is only logged.
                    RegistryKey oKey = Registry.ClassesRoot.OpenSubKey("wvz", true);
                    if (oKey == null)
                    {
                        oKey = Registry.ClassesRoot.CreateSubKey("wvz");
                        oKey.SetValue("", "URL:WVZ Protocol");
                        oKey.SetValue("WVZ Protocol", "");

                        oKey = oKey.CreateSubKey(@"shell\open\command");
                        // The command quotes the executable path and passes the whole URL as %1,
                        // so opening a wvz: link runs the commander with that URL as its argument.
                        oKey.SetValue("", "\"" + m_installFolder + "VitaleZenCommander.exe\" %1");
                    }
                    if(oKey!=null)
                    {
                        oKey.Close();
                    }
                }
                catch (Exception er)
                {
                    ErrorManagerOnInstall.Instance.SetException(er);
                }

                if (!Directory.Exists(m_installFolder + "\\minipyx")) Directory.CreateDirectory(m_installFolder + "\\minipyx");
   
                // The archive is read entry by entry with SharpZipLib; a missing or unreadable
                // archive throws to the outer catch.
                ZipInputStream zipInputStream = new ZipInputStream(File.Open(m_installFolder + "\\minipyx.zip", FileMode.Open, FileAccess.Read, FileShare.Read));
                ZipEntry archEntry;

                while ((archEntry = zipInputStream.GetNextEntry()) != null)
                {
                    if (archEntry.IsDirectory)
                    {
                        // Entry names are relative to the archive root, so each directory is
                        // recreated under minipyx; CreateDirectory also creates any missing
                        // parents.
                        if (!Directory.Exists(m_installFolder + "\\minipyx\\" + archEntry.Name)) Directory.CreateDirectory(m_installFolder + "\\minipyx\\" + archEntry.Name);
                    }
                    else
                    {

                        try
                        {
                            // An existing file is deleted first so the new content fully replaces
                            // it. Each file has its own try, so a locked file is logged and the
                            // other entries still extract.
                            if (File.Exists(m_installFolder + "\\minipyx\\" + archEntry.Name)) File.Delete(m_installFolder + "\\minipyx\\" + archEntry.Name);
                            FileStream fs = File.Create(m_installFolder + "\\minipyx\\" + archEntry.Name);

                            // Copies the current entry in 2048-byte blocks. Read returns 0 at the
                            // end of the entry, not of the archive, so the loop stops per file: a
                            // 5000-byte entry gives reads of 2048, 2048, 904 and then 0.
                            int blocSize = 2048;
                            byte[] bloc = new byte[blocSize];
                            while (true)
                            {
                                blocSize = zipInputStream.Read(bloc, 0, bloc.Length);
                                if (blocSize > 0)
                                {
                                    fs.Write(bloc, 0, blocSize);
                                    continue;
                                }
                                break;
                            }
                            fs.Dispose();
                            fs.Close();
                        }
                        catch (Exception er)
                        {
                            ErrorManagerOnInstall.Instance.SetException(er);
                        }
                    }
                }

                zipInputStream.Dispose();
                zipInputStream.Close();
            }
            catch (Exception er)
            {
                ErrorManagerOnInstall.Instance.SetException(er);
            }
        }
        /// <summary>
        /// Advances the wizard. On the mail page it writes one Internet.par section for the current
        /// index and, once every page is done, rewrites the counter start in the ini and shows the
        /// reboot page. On the reboot page it restarts the machine or quits.
        /// </summary>
        private void nextBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mailGrid.Visibility == System.Windows.Visibility.Visible)
                {
                    


                    // Reads the id for the current page before writing, so m_ADELIES holds an
                    // entry at m_currPrat when the program answered in time.
                    LirePS();
                    // The first section creates the file and later ones append to it. Both
                    // branches write the same keys, and the SMTP login and password are written
                    // only when the SMTP box is checked.
                    if (!File.Exists("c:\\pyxvital\\Internet.par"))
                    {
                        // If no id was read, nothing is written but m_currPrat still advances, so
                        // the page count is still reached.
                        if (m_ADELIES.Count > m_currPrat)
                        {
                            StreamWriter vz_write = new StreamWriter(File.Create("c:\\pyxvital\\Internet.par"));
                            vz_write.WriteLine("[" + m_ADELIES[m_currPrat] + "]");
                            vz_write.WriteLine("SMTP_server=" + smtpTbx.Text);
                            if (smtpChbx.IsChecked.Value)
                            {
                                vz_write.WriteLine("ESMTP_Login=" + smtploginTbx.Text);
                                vz_write.WriteLine("ESMTP_Password=" + smtppassTbx.Text);
                            }
                            vz_write.WriteLine("POP_server=" + popTbx.Text);
                            vz_write.WriteLine("POP_Login=" + loginTbx.Text);
                            vz_write.WriteLine("POP_Password=" + passTbx.Text);
                            vz_write.WriteLine("Mail_Addr=" + mailTbx.Text);
                            vz_write.Flush();
                            vz_write.Close();
                            vz_write.Dispose();
                        }
                        m_currPrat++;

                    }
                    else
                    {
                        if (m_ADELIES.Count > m_currPrat)
                        {
                            // Opening for read-write and seeking to the end appends without
                            // truncating; the StreamWriter then starts at that position.
                            FileStream fs = File.Open("c:\\pyxvital\\Internet.par", FileMode.Open, FileAccess.ReadWrite);
                            fs.Seek(0, SeekOrigin.End);
                            StreamWriter vz_write = new StreamWriter(fs);
                            vz_write.WriteLine("[" + m_ADELIES[m_currPrat] + "]");
                            vz_write.WriteLine("SMTP_server=" + smtpTbx.Text);
                            if (smtpChbx.IsChecked.Value)
                            {
                                vz_write.WriteLine("ESMTP_Login=" + smtploginTbx.Text);
                                vz_write.WriteLine("ESMTP_Password=" + smtppassTbx.Text);
                            }
                            vz_write.WriteLine("POP_server=" + popTbx.Text);
                            vz_write.WriteLine("POP_Login=" + loginTbx.Text);
                            vz_write.WriteLine("POP_Password=" + passTbx.Text);
                            vz_write.WriteLine("Mail_Addr=" + mailTbx.Text);
                            vz_write.Flush();
                            vz_write.Close();
                            vz_write.Dispose();
                        }
                        m_currPrat++;
                    }

                    if (m_currPrat >= m_nbPrat)
                    {
                        if (File.Exists("c:\\pyxvital\\Pyxvital.ini"))
                        {
                            // The ini is read and written as code page 28591 (ISO-8859-1), so
                            // every byte, accented ones included, round-trips unchanged.
                            StreamReader sr = new StreamReader(File.OpenRead("c:\\pyxvital\\Pyxvital.ini"), Encoding.GetEncoding(28591));
                            string file = sr.ReadToEnd();
                            sr.Close();
                            sr.Dispose();
                            // Splits the range 1..999999 between stations: base = 999999 *
                            // m_currPoste / m_nbPoste + 1, using integer division. With the
                            // current values 0 and 1 this gives 1; with m_currPoste 1 of m_nbPoste
                            // 2 it gives 499999 + 1 = 500000.
                            int base_pos = (1000000 - 1) * m_currPoste / m_nbPoste;
                            base_pos += 1;
                            file = file.Replace("Numero_FSE_debut=1", "Numero_FSE_debut=" + base_pos);

                            // The previous ini is kept as .old, replacing any older backup, before
                            // the file is recreated with the new counter.
                            if (File.Exists("c:\\pyxvital\\Pyxvital.ini.old")) File.Delete("c:\\pyxvital\\Pyxvital.ini.old");
                            File.Copy("c:\\pyxvital\\Pyxvital.ini", "c:\\pyxvital\\Pyxvital.ini.old");
                            File.Delete("c:\\pyxvital\\Pyxvital.ini");

                            StreamWriter sw = new StreamWriter(File.Create("c:\\pyxvital\\Pyxvital.ini"), Encoding.GetEncoding(28591));
                            sw.Write(file);
                            sw.Flush();
                            sw.Close();
                            sw.Dispose();
                        }
                        mailGrid.Visibility = System.Windows.Visibility.Collapsed;
                        rebootGrid.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        // More pages remain, so the mail grid is hidden and the id for the next
                        // index is read.
                        mailGrid.Visibility = System.Windows.Visibility.Collapsed;
                        LirePS();
                    }
                }
                else if (rebootGrid.Visibility == System.Windows.Visibility.Visible)
                {
                    // A checked box restarts the machine at once (-r -t 0); otherwise only this
                    // application exits.
                    if (rebootChbx.IsChecked.Value)
                    {
                        Process.Start("shutdown.exe", "-r -t 0");                       
                    }
                    else
                    {
                        Application.Current.Shutdown();
                    }
                }
            }
            catch (Exception er)
            {
                ErrorManagerOnInstall.Instance.SetException(er);
            }
        }
        /// <summary>
        /// Unpacks pyxvital.zip into pyxsetup and runs its setup silently. It then moves leftover
        /// .par files into their folders, merges the directory keys of the old ini into the new one
        /// and copies m_FilesMerge over the installed program. The extraction and the later steps
        /// each have their own catch, so a failed extraction is logged and the rest still runs.
        /// </summary>
        private void InstallPyx()
        {

            try
            {
                if (!Directory.Exists(m_installFolder + "\\pyxsetup")) Directory.CreateDirectory(m_installFolder + "\\pyxsetup");

                // Unlike the constructor's extraction, files are not deleted first, since
                // File.Create truncates an existing file. There is no per-file try here, so one
                // failure ends the whole extraction.
                ZipInputStream zipInputStream = new ZipInputStream(File.Open(m_installFolder.Replace("VitalZenService.exe", "") + "\\pyxvital.zip", FileMode.Open, FileAccess.Read, FileShare.Read));
                ZipEntry archEntry;

                while ((archEntry = zipInputStream.GetNextEntry()) != null)
                {
                    if (archEntry.IsDirectory)
                    {
                        if (!Directory.Exists(m_installFolder + "\\pyxsetup\\" + archEntry.Name)) Directory.CreateDirectory(m_installFolder + "\\pyxsetup\\" + archEntry.Name);
                    }
                    else
                    {


                        FileStream fs = File.Create(m_installFolder + "\\pyxsetup\\" + archEntry.Name);

                        int blocSize = 2048;
                        byte[] bloc = new byte[blocSize];
                        while (true)
                        {
                            blocSize = zipInputStream.Read(bloc, 0, bloc.Length);
                            if (blocSize > 0)
                            {
                                fs.Write(bloc, 0, blocSize);
                                continue;
                            }
                            break;
                        }
                        fs.Dispose();
                        fs.Close();
                    }
                }

                zipInputStream.Dispose();
                zipInputStream.Close();
            }
            catch (Exception er)
            {
                ErrorManagerOnInstall.Instance.SetException(er);
            }

            try
            {

                // The old ini content is captured before the setup runs, because the setup can
                // replace the file; it is the source for the directory values restored below. If
                // no ini exists, old_pyxvital stays empty.
                Encoding vz_cp1252 = Encoding.GetEncoding(1252);
                string old_pyxvital = "";
                if (File.Exists("c:\\pyxvital\\Pyxvital.ini"))
                {
                    StreamReader sr_old = new StreamReader(File.OpenRead("c:\\pyxvital\\Pyxvital.ini"), vz_cp1252);
                    old_pyxvital = sr_old.ReadToEnd();
                    sr_old.Dispose();
                    sr_old.Close();
                }
                // Runs the extracted setup with -auto in a hidden window and blocks until it
                // exits; since this runs from a button handler, the window does not respond
                // meanwhile.
                if (File.Exists(m_installFolder + "\\pyxsetup\\Setup.exe"))
                {
                    ProcessStartInfo psi = new ProcessStartInfo();
                    psi.Arguments = "-auto";
                    psi.FileName = m_installFolder + "\\pyxsetup\\Setup.exe";
                    psi.WindowStyle = ProcessWindowStyle.Hidden;
                    psi.CreateNoWindow = true;
                    using (Process proc = Process.Start(psi))
                    {
                        proc.WaitForExit();
                    }
                }


                if (File.Exists("c:\\pyxvital\\Pyxnet.ini"))
                {
                    // Removes a fixed entry text from Pyxnet.ini and rewrites the file with
                    // everything else unchanged.
                    string old_pyxnet = File.ReadAllText("c:\\pyxvital\\Pyxnet.ini");
                    File.WriteAllText("c:\\pyxvital\\Pyxnet.ini", old_pyxnet.Replace("Entry=Wanadoo", ""));
                }

                try
                {
                    // Moves Actes_*.par files into Factures and CV_*.par files from Interf into
                    // CV. CopyTo does not overwrite, so a name already at the destination throws,
                    // the exception is ignored and the source file stays in place.
                    DirectoryInfo dii = new DirectoryInfo("c:\\pyxvital");
                    FileInfo[] fis = dii.GetFiles("Actes_*.par");
                    foreach (FileInfo fi in fis)
                    {
                        try
                        {
                            fi.CopyTo("c:\\pyxvital\\Factures\\" + fi.Name);
                            fi.Delete();
                        }
                        catch (Exception) { }
                    }
                    dii = new DirectoryInfo("c:\\pyxvital\\Interf\\");
                    fis = dii.GetFiles("CV_*.par");
                    foreach (FileInfo fi in fis)
                    {
                        try
                        {
                            fi.CopyTo("c:\\pyxvital\\CV\\" + fi.Name);
                            fi.Delete();
                        }
                        catch (Exception) { }
                    }
                    // This copy does not overwrite either. If MT.par already exists in CV or is
                    // missing from Interf, the exception is logged, and since this is the last
                    // step in the block nothing else is skipped.
                    File.Copy("c:\\pyxvital\\Interf\\MT.par", "c:\\pyxvital\\CV\\MT.par");
                }
                catch (Exception ex) { ErrorManagerOnInstall.Instance.SetException(ex); }

                // The merge runs only if the setup left an ini file; otherwise the file copies
                // below are skipped as well.
                if (File.Exists("c:\\pyxvital\\Pyxvital.ini"))
                {

                    StreamReader sr_new = new StreamReader(File.OpenRead("c:\\pyxvital\\Pyxvital.ini"), vz_cp1252);
                    string new_pyxvital = sr_new.ReadToEnd();
                    sr_new.Dispose();
                    sr_new.Close();

                    // Both versions are parsed with ParseurIni, and the twelve directory keys of
                    // the "Répertoires" section are carried from the old version into the new one.
                    // Each key has its own try, so a missing key or section skips only that key.
                    Gallefen.ParseurIni pis_new = new Gallefen.ParseurIni();
                    pis_new.Load(new_pyxvital);

                    Gallefen.ParseurIni pis_old = new Gallefen.ParseurIni();
                    pis_old.Load(old_pyxvital);

                    try { pis_new.SetValueNotEmpty("Répertoires", "Interface", pis_old.GetValue("Répertoires", "Interface")); }
                    catch (Exception) { }
                    try { pis_new.SetValueNotEmpty("Répertoires", "Tables", pis_old.GetValue("Répertoires", "Tables")); }
                    catch (Exception) { }
                    try { pis_new.SetValueNotEmpty("Répertoires", "Certificats", pis_old.GetValue("Répertoires", "Certificats")); }
                    catch (Exception) { }
                    try { pis_new.SetValueNotEmpty("Répertoires", "Arl", pis_old.GetValue("Répertoires", "Arl")); }
                    catch (Exception) { }
                    try { pis_new.SetValueNotEmpty("Répertoires", "Types", pis_old.GetValue("Répertoires", "Types")); }
                    catch (Exception) { }
                    try { pis_new.SetValueNotEmpty("Répertoires", "Lots", pis_old.GetValue("Répertoires", "Lots")); }
                    catch (Exception) { }
                    try { pis_new.SetValueNotEmpty("Répertoires", "Fond", pis_old.GetValue("Répertoires", "Fond")); }
                    catch (Exception) { }
                    try { pis_new.SetValueNotEmpty("Répertoires", "Fse", pis_old.GetValue("Répertoires", "Fse")); }
                    catch (Exception) { }
                    try { pis_new.SetValueNotEmpty("Répertoires", "Mises_a_jour", pis_old.GetValue("Répertoires", "Mises_a_jour")); }
                    catch (Exception) { }
                    try { pis_new.SetValueNotEmpty("Répertoires", "Simulateur", pis_old.GetValue("Répertoires", "Simulateur")); }
                    catch (Exception) { }
                    try { pis_new.SetValueNotEmpty("Répertoires", "CV", pis_old.GetValue("Répertoires", "CV")); }
                    catch (Exception) { }
                    try { pis_new.SetValueNotEmpty("Répertoires", "Fichiers", pis_old.GetValue("Répertoires", "Fichiers")); }
                    catch (Exception) { }


                    // Writes the merged ini back as code page 1252, the same encoding used to read
                    // both versions.
                    StreamWriter sw_new = new StreamWriter(File.Create("c:\\pyxvital\\Pyxvital.ini"), vz_cp1252);
                    sw_new.Write(pis_new.GetDatas());
                    sw_new.Flush();
                    sw_new.Dispose();
                    sw_new.Close();

                    // Copies the nine listed files with overwrite on; a missing source or a locked
                    // target is skipped silently.
                    foreach (string f in m_FilesMerge)
                    {
                        try { File.Copy(m_installFolder + "\\pyxsetup\\" + f, "c:\\pyxvital\\" + f,true); }
                        catch (Exception) { }
                    }
                }
            }
            catch (Exception er)
            {
                ErrorManagerOnInstall.Instance.SetException(er);
            }

           
        }

        /// <summary>
        /// Starts c:\pyxvital\Pyxvital.exe if it is not already running, then asks it through two
        /// SSV_Command calls whether it is ready. When it is, the method reads the value after
        /// "ADELI=" from the ini and appends it to m_ADELIES.
        /// </summary>
        private void LirePS()
        {
            if (File.Exists("c:\\pyxvital\\Pyxvital.exe"))
            {
                
                // A process from an earlier call is reused while it is still running, so repeated
                // calls do not start another instance.
                if (m_proc == null || m_proc.HasExited)
                {
                    ProcessStartInfo psi = new ProcessStartInfo();
                    psi.FileName = "c:\\pyxvital\\Pyxvital.exe";
                    m_proc = Process.Start(psi);
                }
            }

            string psiniContent = "";
            int idx = -1;
            string numAdel = "";
            int nbFois = 0;
            // At most two passes. Each pass either finds ADELI= or, when the program gives no
            // usable answer, sleeps one second, so an unsuccessful call returns after about two
            // seconds plus the call time.
            while (idx < 0 && nbFois < 2)
            {
                nbFois++;
                if (m_proc.Responding)
                {
                    VZTESTREST.VZLoop loopServices = new VZTESTREST.VZLoop();
                    string resultsCall = loopServices.SSV_Command(0, "CP");
                    // The first command must answer with a return element whose text is exactly P;
                    // only then is the second command sent.
                    if (resultsCall.IndexOf("<return xsi:type=\"xsd:string\">P</return>") > 0)
                    {
                        resultsCall = loopServices.SSV_Command(0, "P");
                        int deb = resultsCall.IndexOf("<return xsi:type=\"xsd:string\">");
                        int fin = resultsCall.IndexOf("</return>");
                        // 30 is the length of the opening tag <return xsi:type="xsd:string">, so
                        // the substring is the element's text; for example, that tag followed by
                        // OK</return> gives "OK". A result starting with E skips the ini read and
                        // leaves idx at -1, so the loop tries again.
                        resultsCall = resultsCall.Substring(deb + 30, fin - (deb + 30));

                        if (resultsCall[0] != 'E')
                        {
                            StreamReader sr = new StreamReader(File.OpenRead("c:\\pyxvital\\Pyxvital.ini"));
                            psiniContent = sr.ReadToEnd();
                            sr.Close();
                            sr.Dispose();
                            idx = psiniContent.IndexOf("ADELI=");
                        }
                    }
                    else
                    {
                        Thread.Sleep(1000);
                    }
                }else
                {
                    Thread.Sleep(1000);
                }
            }

            if (idx > 0)
            {
                // The id runs from just after "ADELI=" (6 characters) to the next carriage return,
                // so "ADELI=123\r\n" yields "123"; this relies on CRLF line endings in the ini.
                int finadel = psiniContent.IndexOf("\r", idx);
                numAdel = psiniContent.Substring(idx + 6, finadel - idx - 6);

                m_ADELIES.Add(numAdel);
            }
        }
        /// <summary>
        /// Shows the SMTP login and password fields; nextBtn_Click writes those values only while
        /// the box is checked.
        /// </summary>
        private void smtpChbx_Checked(object sender, RoutedEventArgs e)
        {
            smtploginLbl.Visibility = System.Windows.Visibility.Visible;
            smtploginTbx.Visibility = System.Windows.Visibility.Visible;
            smtppassLbl.Visibility = System.Windows.Visibility.Visible;
            smtppassTbx.Visibility = System.Windows.Visibility.Visible;
        }

        private void smtpChbx_Unchecked(object sender, RoutedEventArgs e)
        {
            smtploginLbl.Visibility = System.Windows.Visibility.Collapsed;
            smtploginTbx.Visibility = System.Windows.Visibility.Collapsed;
            smtppassLbl.Visibility = System.Windows.Visibility.Collapsed;
            smtppassTbx.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void laposteRbt_Checked(object sender, RoutedEventArgs e)
        {
            // The null check covers the Checked event firing while InitializeComponent is still
            // building the window, before the text boxes exist.
            if (popTbx != null)
            {
                // Fills in fixed provider defaults; the login and address fields hold only the
                // domain part for the user to complete. Setting smtpChbx to true also shows the
                // SMTP credential fields through smtpChbx_Checked.
                popTbx.Text = "pop.laposte.net";
                loginTbx.Text = "@laposte.net";
                passTbx.Text = "";
                mailTbx.Text = "@laposte.net";
                smtpTbx.Text = "smtp.laposte.net";
                smtploginTbx.Text = "@laposte.net";
                smtppassTbx.Text = "";
                smtpChbx.IsChecked = true;
            }
        }

        private void taltadorRbt_Checked(object sender, RoutedEventArgs e)
        {
            // Same kind of presets for a second provider, without the null guard used in
            // laposteRbt_Checked.
            popTbx.Text = "mail.taltador.example";
            loginTbx.Text = "@taltador.example";
            passTbx.Text = "";
            mailTbx.Text = "@taltador.example";
            smtpTbx.Text = "mail.taltador.example";
            smtploginTbx.Text = "@taltador.example";
            smtppassTbx.Text = "";
            smtpChbx.IsChecked = true;
        }

        private void autreRbt_Checked(object sender, RoutedEventArgs e)
        {
            // Clears every field and unchecks SMTP authentication, which collapses its credential
            // fields through smtpChbx_Unchecked.
            popTbx.Text = "";
            loginTbx.Text = "";
            passTbx.Text = "";
            mailTbx.Text = "";
            smtpTbx.Text = "";
            smtploginTbx.Text = "";
            smtppassTbx.Text = "";
            smtpChbx.IsChecked = false;
        }

        private void deployBtn_Click(object sender, RoutedEventArgs e)
        {
            // Runs the whole install synchronously on the UI thread, so the window stays busy
            // until the setup process exits.
            InstallPyx();
         
        }

    }
  
}
