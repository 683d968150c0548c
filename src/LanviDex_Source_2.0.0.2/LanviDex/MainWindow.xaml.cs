using LanviDex.Properties;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Management.Automation;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace LanviDex
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        private RSACryptoServiceProvider rsa;
        private const string DecrFolder = @".\TmpDecrypt\";
        private const string keyName = "WmiBiosKey";        //Name of the Key placed in the CSP(Cryptographic Service Provider)
        private const string FileType = ".ps1";
        private const string TmpFileName = "_tmp_.ps1";

        public string ProductName = "";
        public string SerialNumber = "";
        public string Manufacturer = "";

        private CspParameters cspp = new CspParameters();

        public class ItemBIOS
        {
            public string OSSelect { get; set; }
            public string LegacyUSBSupport { get; set; }
            public string CSMSupport { get; set; }
            public string PXEBoot { get; set; }
            public string InternalNumlock { get; set; }
            public string WMIVersion { get; set; }
            public string UEFIBoot { get; set; }
            public string LegacyBoot { get; set; }
            public string BootPriority { get; set; }
            public string CDDVDAPowerControl { get; set; }
            public string AnyKeyWakeup { get; set; }
            public string USBWakeup { get; set; }
            public string DKBDWakeupS3 { get; set; }
            public string RTCS4Wakeup { get; set; }
            public string BatteryMode { get; set; }
            public string PowerButtonDelay { get; set; }
            public string SystemPolicy { get; set; }
            public string ACInitiation { get; set; }
            public string HallSensor { get; set; }
            public string PowerShareUSB { get; set; }
            public string SATAMode { get; set; }
            public string SystemImageRecovery { get; set; }
            public string ScreenTappingforBootOp { get; set; }
            public string MACAddressPassThrough { get; set; }
            public string ChargingBackupbattery { get; set; }

            public string IntelAMTSupport { get; set; }
            public string IntelAMTSetupPrompt { get; set; }
            public string IntelAMTUSBProvision { get; set; }
            public string IntelVT { get; set; }
            public string VTd { get; set; }
            public string SGX { get; set; }
            public string DVMT { get; set; }
            public string P1Function { get; set; }
            public string EmergencybuttonDelay { get; set; }
            public string P2Function { get; set; }

            public string WirelessLAN { get; set; }
            public string WWAN { get; set; }
            public string Bluetooth { get; set; }
            public string WirelessLANBluetooth { get; set; }
            public string MediaCardReader { get; set; }
            public string SmartCardReader { get; set; }
            public string RFID { get; set; }
            public string HDAudio { get; set; }
            public string FingerprintScanner { get; set; }
            public string IntergratedWebcam { get; set; }
            public string SystemUSBPort { get; set; }
            public string UpperLeftPortSetting { get; set; }
            public string LowerLeftPortSetting { get; set; }
            public string UpperBackPortSetting { get; set; }
            public string LowerBackPortSetting { get; set; }
            public string BottomRightPortSetting { get; set; }
            public string UpperRightPortSetting { get; set; }
            public string BackPortSetting { get; set; }
            public string LeftofBackPortSetting { get; set; }
            public string RightofBackPortSeting { get; set; }
            public string LeftPortSetting { get; set; }
            public string RightPortSetting { get; set; }
            public string TYPECPortSetting { get; set; }
            public string DockingUSBPortSetting { get; set; }

            public string Microphone { get; set; }
            public string InternalSpeaker { get; set; }
            public string ExternalUSBPort { get; set; }
            public string PortSetting { get; set; }
            public string SerialPortCOM1 { get; set; }
            public string COM1Mode { get; set; }
            public string SerialPortCOM2 { get; set; }
            public string COM2Mode { get; set; }
            public string DebugUartPort { get; set; }
            public string PasswordonBoot { get; set; }
            public string StrongPassword { get; set; }
            public string PasswordConfig { get; set; }
            public string SecureBoot { get; set; }
            public string SecurityFreezeLock { get; set; }
            public string TPMSupport { get; set; }
            public string IntelTrustedExeTech { get; set; }
            public string BootTypeOrder { get; set; }

            public string USBFloppyDrive { get; set; }
            public string HardDiskDrive { get; set; }
            public string USBDiskDrive { get; set; }
            public string USBCDDVDDrive { get; set; }
            public string NetworkDrive { get; set; }
            public string CDDVDDrive { get; set; }
        }
        public MainWindow(App.ActionParameter action)
        {
            InitializeComponent();
            Visibility = Visibility.Hidden;
            // init
            Manufacturer = GetWMIInformation("\\root\\CIMV2", "SELECT * FROM Win32_BaseBoard", "Manufacturer").Trim().ToUpper();
            ProductName = GetWMIInformation("\\root\\CIMV2", "SELECT Name FROM Win32_ComputerSystemProduct", "Name").Trim().ToUpper();
            string baseboardSN = GetWMIInformation("\\root\\CIMV2", "SELECT SerialNumber FROM Win32_BaseBoard", "SerialNumber").Trim().ToUpper();
            string biosSN = GetWMIInformation("\\root\\CIMV2", "SELECT SerialNumber FROM Win32_Bios", "SerialNumber").Trim().ToUpper();
            if (string.Compare(baseboardSN, biosSN, true) == 0)
            {
                SerialNumber = biosSN;
            }
            else
            {
                SerialNumber = biosSN != "" ? biosSN : baseboardSN;
            }

            TextBlock_Model.Text = ProductName;
            TextBlock_Version.Text = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            this.Title += " - " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // 先檢查是不是Getac製品，不是的話毋須操作
            if (Manufacturer != "PRIVOBEX")
            {
                MessageBox.Show("This tool only supports Privobex device", "Error");
                Application.Current.Shutdown(1);
                return;
            }

            // 依據參數執行動作
            if (action.ToolAction == App.BIOSAction.Set)
            {
                Environment.ExitCode = SetBIOS(action.sSetFile);
                Application.Current.Shutdown(Environment.ExitCode);
            }
            else if (action.ToolAction == App.BIOSAction.Copy)
            {
                Environment.ExitCode = CopyBIOS(action.sPassword, action.bCopyEncrypt);
                Application.Current.Shutdown(Environment.ExitCode);
            }
            else if (action.ToolAction == App.BIOSAction.Default)
            {
                Environment.ExitCode = ExecuteDefaultWMI(action.sPassword);
                Application.Current.Shutdown(Environment.ExitCode);
            }
            else
            {
                // show ui
                Visibility = Visibility.Visible;
            }
        }

        //--- Basic procedure of BIOS Setting ---

        //Set BIOS Step 1:
        //Function to set BIOS Settings by file
        private int SetBIOS(string EncFile)
        {
            int Success = 1;

            ImportPublicKey();       //Load public key

            if (rsa == null)
            {
                System.Windows.MessageBox.Show("Key not set.");
                return Success;
            }

            //Set BIOS Step 2:
            //Decrypt setup file
            string TmpFile = DecryptFile(EncFile);

            //Set BIOS Step 3:
            //Run WMI command to set individual item
            Success = ExecuteWMI(TmpFile);

            DeleteDecryptFile();

            return Success;
        }

        private void Button_Set_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDlg = new OpenFileDialog();
            openFileDlg.DefaultExt = ".enc";
            openFileDlg.Filter = "Encrypt File (*.enc)|*.enc";

            Nullable<bool> result = openFileDlg.ShowDialog();

            if (result == true)
            {
                TextBlock_Set.Text = System.IO.Path.GetFileName(openFileDlg.FileName);
                Environment.ExitCode = SetBIOS(openFileDlg.FileName);
                TextBlock_Status.Text = "done";
                Application.Current.Shutdown(Environment.ExitCode);
            }
        }

        private void GetPrivateKey()
        {
            cspp.KeyContainerName = keyName;
            rsa = new RSACryptoServiceProvider(cspp);
            rsa.PersistKeyInCsp = true;
        }

        #region Public Key Import
        //Load public key
        private void ImportPublicKey()
        {

            StreamReader sr = new StreamReader(new MemoryStream(LanviDex.Properties.Resources.RsaPublicKey));    //Load public key from Resource
            cspp.KeyContainerName = keyName;
            cspp.Flags = CspProviderFlags.UseMachineKeyStore;
            rsa = new RSACryptoServiceProvider(cspp);
            string keytxt = sr.ReadToEnd();
            rsa.FromXmlString(keytxt);
            rsa.PersistKeyInCsp = true;
            sr.Close();
        }

        #endregion

        #region Decrypt File
        //decrypt file
        private string DecryptFile(string fullfilename)
        {
            try
            {
                string filename = System.IO.Path.GetFileName(fullfilename);
                RijndaelManaged RMCrypto = new RijndaelManaged();
                RMCrypto.KeySize = 256;
                RMCrypto.BlockSize = 256;
                RMCrypto.Mode = CipherMode.CBC;

                byte[] LenK = new byte[4];
                byte[] LenIV = new byte[4];
                string newFile = DecrFolder + filename.Substring(0, filename.LastIndexOf(".")) + FileType;

                using (FileStream inFs = new FileStream(fullfilename, FileMode.Open))
                {

                    inFs.Seek(0, SeekOrigin.Begin);
                    inFs.Read(LenK, 0, 3);
                    inFs.Seek(4, SeekOrigin.Begin);
                    inFs.Read(LenIV, 0, 3);

                    int lenK = BitConverter.ToInt32(LenK, 0);
                    int lenIV = BitConverter.ToInt32(LenIV, 0);
                    int startFc = lenK + lenIV + 8;
                    int lenFc = (int)inFs.Length - startFc;

                    //create byte arrays to get the length of encrypted key and IV
                    //these values were stored as 4 bytes each at the beginning of the encrypted package
                    byte[] KeyEncrypted = new byte[lenK];
                    byte[] IV = new byte[lenIV];

                    //Read the Key and IV
                    inFs.Seek(8, SeekOrigin.Begin);
                    inFs.Read(KeyEncrypted, 0, lenK);
                    inFs.Seek(8 + lenK, SeekOrigin.Begin);
                    inFs.Read(IV, 0, lenIV);
                    Directory.CreateDirectory(DecrFolder);

                    byte[] KeyDecrypted;
                    ICryptoTransform transform;
                    KeyDecrypted = rsa.Decrypt(KeyEncrypted, false);

                    transform = RMCrypto.CreateDecryptor(KeyDecrypted, IV);
                    TextBlock_Status.Text = "Decrypting file...";
                    using (FileStream outFs = new FileStream(newFile, FileMode.Create))
                    {
                        int i = 0;
                        int blockSizeBytes = RMCrypto.BlockSize / 8;
                        byte[] buffer = new byte[blockSizeBytes];

                        inFs.Seek(startFc, SeekOrigin.Begin);

                        using (CryptoStream outStreamDecrypted = new CryptoStream(outFs, transform, CryptoStreamMode.Write))
                        {
                            do
                            {
                                i = inFs.Read(buffer, 0, blockSizeBytes);
                                outStreamDecrypted.Write(buffer, 0, i);

                            } while (i > 0);

                            outStreamDecrypted.FlushFinalBlock();
                            outStreamDecrypted.Close();
                        }
                        outFs.Close();
                    }
                    inFs.Close();
                }

                return newFile;

            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.ToString());
                DeleteDecryptFile();
                return "";
            }
        }

        //Run WMI script to set BIOS item
        private int ExecuteWMI(string fileName)
        {
            int success = 1;
            try
            {
                if (System.IO.File.Exists(fileName))
                {
                    using (PowerShell PowerShellInstance = PowerShell.Create())
                    {
                        PowerShellInstance.AddCommand("Set-ExecutionPolicy").AddParameter("Scope", "CurrentUser").AddParameter("ExecutionPolicy", "Unrestricted").Invoke();
                        PowerShellInstance.AddScript(fileName).Invoke();
                        if (PowerShellInstance.Streams.Error != null && PowerShellInstance.Streams.Error.Count > 0)
                        {
                            success = 1;
                            foreach (ErrorRecord er in PowerShellInstance.Streams.Error)
                            {
                                System.Windows.MessageBox.Show(er.ToString());
                            }
                        }
                        else
                        {
                            success = 0;
                        }
                    }
                }
                else
                {
                    success = 1;
                }
            }
            catch (Exception exception)
            {
                success = 1;
                System.Windows.MessageBox.Show(exception.ToString());
            }
            return success;
        }
        //Delete temporary file.
        private void DeleteDecryptFile()
        {
            if (System.IO.Directory.Exists(DecrFolder))
            {
                System.IO.Directory.Delete(DecrFolder, true);
            }
        }

        #endregion

        //Copy BIOS settings
        #region Copy BIOS Setting
        private int CopyBIOS(string BiosPassword, bool Encrypted)
        {
            try
            {
                string ModelSN = ProductName + "_" + SerialNumber;

                //generate string of current BIOS setting
                string ScriptContent = GenCurrentBIOSSetting(BiosPassword);
                //paste to new file
                string newFileName = ModelSN + "_BIOS_Setting";

                if (Encrypted)
                {
                    WriteToEncryptFile(newFileName, ScriptContent);
                }
                else
                {
                    WriteToFile(newFileName, ScriptContent);
                }
            }
            catch (Exception exception)
            {
                if (File.Exists(TmpFileName))
                {
                    File.Delete(TmpFileName);
                }
                System.Windows.MessageBox.Show(exception.ToString());
                return 1; //fail
            }
            return 0; //success
        }

        private void Button_Copy_Click(object sender, RoutedEventArgs e)
        {
            string copyPassword = TextBox_CopyPassword.Text.Trim();
            bool copyEncrypt = CheckBox_Encrypt.IsChecked.GetValueOrDefault();
            Environment.ExitCode = CopyBIOS(copyPassword, copyEncrypt);
            TextBlock_Status.Text = "done";
            Application.Current.Shutdown(Environment.ExitCode);

        }

        private void WriteToFile(string scriptTitle, string scriptContent)
        {
            string[] split = { "\\r\\n" };
            string[] Substrings = scriptContent.Split(split, StringSplitOptions.None);
            using (StreamWriter outputFile = new StreamWriter(scriptTitle + FileType))
            {
                foreach (string line in Substrings)
                    outputFile.WriteLine(line);
            }
        }

        private void WriteToEncryptFile(string scriptTitle, string ScriptContent)
        {
            ImportPublicKey();
            string[] split = { "\\r\\n" };
            string[] Substrings = ScriptContent.Split(split, StringSplitOptions.None);
            using (StreamWriter outputFile = new StreamWriter(TmpFileName))
            {
                foreach (string line in Substrings)
                    outputFile.WriteLine(line);
            }

            string inFile = new System.IO.FileInfo(TmpFileName).FullName;
            EncryptFile(inFile, scriptTitle);
        }

        //Function to Encrypt File
        private string EncryptFile(string inFile, string scriptTitle)
        {
            RijndaelManaged RMCrypto = new RijndaelManaged();
            RMCrypto.KeySize = 256;
            RMCrypto.BlockSize = 256;
            RMCrypto.Mode = CipherMode.CBC;

            ICryptoTransform transform = RMCrypto.CreateEncryptor();

            byte[] KeyEncrypted = rsa.Encrypt(RMCrypto.Key, false);

            //Set key and IV lengths

            int lKey = KeyEncrypted.Length;
            byte[] LKey = BitConverter.GetBytes(lKey);
            int lIV = RMCrypto.IV.Length;
            byte[] LIV = BitConverter.GetBytes(lIV);

            string outFile = scriptTitle + ".enc";

            using (FileStream outFs = new FileStream(outFile, FileMode.Create))
            {
                //Write Key and IV lengths to the file as a header
                //Write into file
                outFs.Write(LKey, 0, 4);
                outFs.Write(LIV, 0, 4);
                outFs.Write(KeyEncrypted, 0, lKey);
                outFs.Write(RMCrypto.IV, 0, lIV);

                using (CryptoStream outStreamEncrypted = new CryptoStream(outFs, transform, CryptoStreamMode.Write))
                {
                    //Now write the cipher text using the CryptoStream
                    int bytesRead = 0;
                    int blockSizeBytes = RMCrypto.BlockSize / 8;
                    byte[] inBlock = new byte[blockSizeBytes];
                    using (FileStream inFs = new FileStream(inFile, FileMode.Open))
                    {
                        // Read from the input file, then encrypt and write to the output file.
                        while (true)
                        {
                            bytesRead = inFs.Read(inBlock, 0, blockSizeBytes);
                            outStreamEncrypted.Write(inBlock, 0, bytesRead);
                            if (bytesRead <= 0)
                                break;
                        }
                        inFs.Close();
                    }
                    outStreamEncrypted.FlushFinalBlock();
                    outStreamEncrypted.Close();
                }
                outFs.Close();
            }

            if (File.Exists(TmpFileName))
            {
                File.Delete(TmpFileName);
            }

            return outFile;

        }

        //to generate string of current BIOS setting
        private string GenCurrentBIOSSetting(string password)
        {
            string queryScript = "";
            string setScript = "";
            try
            {
                queryScript = queryScript + "$a = Get-WMIObject -class " + "\"" + "Set_PrivobexBIOSConfigMode" + "\"" + " -Namespace root\\WMI" + "\r\n" +
                     "$a.Set_PrivobexBIOSConfigMode('" + EscapeSingleQuotes(password) + ",SetStart')" + "\r\n" +
                     "$a = Get-WMIObject -class " + "\"" + "Query_PrivobexBIOSSettings" + "\"" + " -Namespace root\\WMI" + "\r\n";

                setScript = setScript + "$a = Get-WMIObject -class " + "\"" + "Set_PrivobexBIOSConfigMode" + "\"" + " -Namespace root\\WMI" + "\r\n" +
                     "$a.Set_PrivobexBIOSConfigMode('" + EscapeSingleQuotes(password) + ",SetStart')" + "\r\n" +
                     "$a = Get-WMIObject -class " + "\"" + "Set_PrivobexBIOSSettings" + "\"" + " -Namespace root\\WMI" + "\r\n";

                foreach (PropertyInfo info in typeof(ItemBIOS).GetProperties())
                {

                    queryScript = queryScript + "$v=$a.Query_PrivobexBIOSSettings(\"" + info.Name + "\").DataOut;write-output(\"" + info.Name + ":$v\")\r\n";
                }
                using (PowerShell PowerShellInstance = PowerShell.Create())
                {
                    PowerShellInstance.AddCommand("Set-ExecutionPolicy").AddParameter("Scope", "CurrentUser").AddParameter("ExecutionPolicy", "Unrestricted").Invoke();
                    Collection<PSObject> PSOutput = PowerShellInstance.AddScript(queryScript).Invoke();
                    if (PowerShellInstance.Streams.Error != null && PowerShellInstance.Streams.Error.Count > 0)
                    {
                        foreach (var er in PowerShellInstance.Streams.Error)
                        {
                            Console.WriteLine(er.ToString());
                        }
                        throw new Exception(string.Join("\r\n", PowerShellInstance.Streams.Error));
                    }
                    else
                    {
                        foreach (var output in PSOutput)
                        {
                            if (output != null)
                            {
                                if (output.ToString().ToLower().IndexOf("not support") == -1 && output.ToString().IndexOf(":") > -1)
                                {
                                    setScript = setScript + "$a.Set_PrivobexBIOSSettings(\"" + output.ToString().Split(':')[0] + "," + output.ToString().Split(':')[1] + "\")" + "\r\n";
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.ToString());
                throw;
            }
            return setScript;
        }
        #endregion

        //Quote a value for use inside a single-quoted PowerShell string
        private static string EscapeSingleQuotes(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        private void Button_Default_Click(object sender, RoutedEventArgs e)
        {
            string defaultPassword = TextBox_DefaultPassword.Text.Trim();
            Environment.ExitCode = ExecuteDefaultWMI(defaultPassword);
            TextBlock_Status.Text = "done";
            Application.Current.Shutdown(Environment.ExitCode);
        }

        //Load Default BIOS Setting
        private int ExecuteDefaultWMI(string BiosPassword)
        {
            int success = 1;
            try
            {
                using (PowerShell PowerShellInstance = PowerShell.Create())
                {
                    PowerShellInstance.AddCommand("Set-ExecutionPolicy").AddParameter("Scope", "CurrentUser").AddParameter("ExecutionPolicy", "Unrestricted").Invoke();
                    string cmds = "$a = Get-WMIObject -class " + "\"" + "Set_PrivobexBIOSConfigMode" + "\"" + " -Namespace root\\WMI" + "\r\n" +
                        "$a.Set_PrivobexBIOSConfigMode('" + EscapeSingleQuotes(BiosPassword) + ",SetStart')" + "\r\n" +
                        "$a = Get-WMIObject -class " + "\"" + "Load_PrivobexDefaultSettings" + "\"" + " -Namespace root\\WMI" + "\r\n" +
                        "$a.Load_PrivobexDefaultSettings()";
                    PowerShellInstance.AddScript(cmds).Invoke();
                    if (PowerShellInstance.Streams.Error != null && PowerShellInstance.Streams.Error.Count > 0)
                    {
                        success = 1;
                        foreach (ErrorRecord er in PowerShellInstance.Streams.Error)
                        {
                            System.Windows.MessageBox.Show(er.ToString());
                        }
                    }
                    else
                    {
                        success = 0; //unlock success result code
                    }
                }
            }
            catch (Exception exception)
            {
                success = 1;
                System.Windows.MessageBox.Show(exception.ToString());
            }
            return success;
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            if (rb.Name == "RadioButton_Set")    // Set
            {
                TextBlock_Status.Text = "selected Set BIOS Settings";
                StackPanel_Set.Visibility = Visibility.Visible;
                StackPanel_Copy.Visibility = Visibility.Collapsed;
                StackPanel_Default.Visibility = Visibility.Collapsed;
            }
            else if (rb.Name == "RadioButton_Copy")
            {
                TextBlock_Status.Text = "selected Copy BIOS Settings";
                StackPanel_Set.Visibility = Visibility.Collapsed;
                StackPanel_Copy.Visibility = Visibility.Visible;
                StackPanel_Default.Visibility = Visibility.Collapsed;
            }
            else if (rb.Name == "RadioButton_Default")
            {
                TextBlock_Status.Text = "selected Load Default BIOS Settings";
                StackPanel_Set.Visibility = Visibility.Collapsed;
                StackPanel_Copy.Visibility = Visibility.Collapsed;
                StackPanel_Default.Visibility = Visibility.Visible;
            }
            else
            {
                StackPanel_Set.Visibility = Visibility.Collapsed;
                StackPanel_Copy.Visibility = Visibility.Collapsed;
                StackPanel_Default.Visibility = Visibility.Collapsed;
            }


        }

        public string GetWMIInformation(string NameSpace, string WMIQueryClass, string Properties)
        {
            string ReturnResult = "";

            try
            {
                ManagementScope Scope = new ManagementScope(string.Format(NameSpace, "localhost"));
                Scope.Connect();
                ObjectQuery Query = new ObjectQuery(WMIQueryClass);
                ManagementObjectSearcher Searcher = new ManagementObjectSearcher(Scope, Query);
                foreach (ManagementObject WmiObject in Searcher.Get())
                {
                    if (WmiObject[Properties] != null)
                    {
                        ReturnResult = WmiObject[Properties].ToString().Trim();
                        break;
                    }
                }
                Query = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
                return ReturnResult;

            }
            catch (Exception) { }
            return "";
        }
    }
}
