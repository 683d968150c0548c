using System;
using System.Windows;

namespace LanviDex
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application
    {
        private void App_Startup(object sender, StartupEventArgs e)
        {
            ActionParameter actionPara = new ActionParameter();
            bool parameterSetFile = false;
            bool parameterPassword = false;
            bool help = false;
            int actionCount = 0;
            for (int j = 0; j < e.Args.Length; j++)
            {
                string parameter = e.Args[j].ToLower();
                if (parameter.Substring(0, 1) == "/" || parameter.Substring(0, 1) == "-")
                {
                    if (parameter.Length != 2)
                    {
                        ShowHelp();
                        return;
                    }
                    string paraAction = parameter.Substring(1, 1);
                    if (paraAction != "f" && paraAction != "c" && paraAction != "p" && paraAction != "e" && paraAction != "h" && paraAction != "r")
                    {
                        ShowHelp();
                        return;
                    }
                    if (paraAction == "f")
                    {
                        actionCount = actionCount + 1;
                        actionPara.ToolAction = BIOSAction.Set;
                        parameterSetFile = true;
                    }
                    else if (paraAction == "c")
                    {
                        actionCount = actionCount + 1;
                        actionPara.ToolAction = BIOSAction.Copy;
                    }
                    else if (paraAction == "p")
                    {
                        actionPara.bPassword = true;
                        parameterPassword = true;
                    }
                    else if (paraAction == "e")
                    {
                        actionPara.bCopyEncrypt = true;
                    }
                    else if (paraAction == "h")
                    {
                        help = true;
                    }
                    else if (paraAction == "r")
                    {
                        actionCount = actionCount + 1;
                        actionPara.ToolAction = BIOSAction.Default;
                    }

                }
                else if (parameterSetFile)
                {
                    actionPara.sSetFile = e.Args[j].Trim();
                    parameterSetFile = false;
                }
                else if (parameterPassword)
                {
                    actionPara.sPassword = e.Args[j].Trim();
                    parameterPassword = false;
                }
            }
            if (help)
            {
                ShowHelp();
                return;
            }
            if (actionCount == 0)
            {
                // nothing parameter, default call ui
                new MainWindow(actionPara);
            }
            else if (actionCount == 1)
            {
                if (actionPara.ToolAction == BIOSAction.Set)
                {
                    if (actionPara.sSetFile != "" && System.IO.Path.GetExtension(actionPara.sSetFile).ToLower() == ".enc")
                    {
                        new MainWindow(actionPara);
                    }
                    else
                    {
                        ShowHelp();
                    }
                }
                else if (actionPara.ToolAction == BIOSAction.Copy)
                {
                    new MainWindow(actionPara);
                    Application.Current.Shutdown();
                }
                else if (actionPara.ToolAction == BIOSAction.Default)
                {
                    new MainWindow(actionPara);
                    Application.Current.Shutdown();
                }
                else
                {
                    ShowHelp();
                }
            }
            else if (actionCount > 1)
            {
                ShowHelp();
            }
        }

        //Show help information
        private void ShowHelp()
        {
            string helpMsg = "";
            helpMsg = helpMsg + "Parameters:" + "\n";
            helpMsg = helpMsg + "    " + "/h: help" + "\n";
            helpMsg = helpMsg + "    " + "/f: (Set) set BIOS settings by the encrypted file (.enc)" + "\n";
            helpMsg = helpMsg + "    " + "/c: (Copy) export BIOS settings to a script file" + "\n";
            helpMsg = helpMsg + "    " + "/e: (Copy) encrypt the script file" + "\n";
            helpMsg = helpMsg + "    " + "/r: (Default) reset BIOS to default settings" + "\n";
            helpMsg = helpMsg + "    " + "/p: (Copy/Default) add supervisor password" + "\n";
            helpMsg = helpMsg + "" + "\n";
            helpMsg = helpMsg + "Example:" + "\n";
            helpMsg = helpMsg + "Set:  " + "LanviDex.exe /f " + "SetBIOSSettings_ACInitiation_Enabled.enc" + "\n";
            helpMsg = helpMsg + "" + "\n";
            helpMsg = helpMsg + "Copy: " + "LanviDex.exe /c" + "\n";
            helpMsg = helpMsg + "Copy + encrypt: " + "LanviDex.exe /c /e" + "\n";
            helpMsg = helpMsg + "Copy + encrypt + password: " + "LanviDex.exe /c /e /p \"yourbiospw\"" + "\n";
            helpMsg = helpMsg + "" + "\n";
            helpMsg = helpMsg + "Default: " + "LanviDex.exe /r" + "\n";
            helpMsg = helpMsg + "Default + password: " + "LanviDex.exe /r /p \"yourbiospw\"" + "\n";
            MessageBox.Show(helpMsg, "LanviDex " + "(v" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() + ")");
            Application.Current.Shutdown();
        }

        public enum BIOSAction
        {
            None,
            Set,
            Copy,
            Default
        };

        public class ActionParameter
        {
            public BIOSAction ToolAction { get; set; }
            public bool bCopyEncrypt { get; set; }
            public bool bPassword { get; set; }
            public string sSetFile { get; set; }
            public string sPassword { get; set; }

            public ActionParameter()
            {
                ToolAction = BIOSAction.None;
                bPassword = false;
                bCopyEncrypt = false;
                sSetFile = "";
                sPassword = "";
            }
        }
    }


}
