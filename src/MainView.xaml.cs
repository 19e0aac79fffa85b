/*
 * Runs the installer's main window. On creation it reads the Office Click-to-Run Platform value
 * from the machine registry and shows, through the bound Message property, whether Excel looks
 * 64-bit, 32-bit or absent. Click handlers start outside processes: the bundle setup executable,
 * msiexec with a Python package, or a download or help address. GetAddInName is a separate static
 * helper that picks the 32-bit or 64-bit add-in file name from the Outlook Bitness value under a
 * given Office version key. Property changes pass through SetField, which raises PropertyChanged
 * only when the value differs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

namespace MTradeInstaller
{
    /// <summary>
    /// MainView.xaml の相互作用ロジック
    /// </summary>
    public partial class MainView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Stays null until SetMessage runs in the constructor.
        /// </summary>
        private string _message;
        /// <summary>
        /// XAML bindings read this through the DataContext, and writes go through SetField, so the
        /// view updates only on a real change.
        /// </summary>
        public string Message
        {
            get => _message;
            set => SetField(ref _message, value);
        }

        public MainView()
        {
            InitializeComponent();
            // Makes the window its own binding source, so bindings to Message resolve against this
            // instance.
            DataContext = this;

            // Runs the registry check once per window, and the message is not refreshed while the
            // window stays open.
            SetMessage();
        }

        private void SetMessage()
        {
            // Can be "x64", "x86", any other Platform string, null when the key has no Platform
            // value, or "" when neither registry view has the key.
            string OfficeBit = GetOfficeBit();

            // The comparisons are exact and case-sensitive, so for example "X64" would fall
            // through to the not-installed message.
            if (OfficeBit == "x64")
            {
                Message = "このPCのExcelは、64bitと思われます。";
            }
            else if (OfficeBit == "x86")
            {
                Message = "このPCのExcelは、32bitと思われます。";
            }
            else
            {
                // Covers null, "" and any unexpected Platform string alike.
                Message = "このPCにExcelは、インストールされていないと思われます。";
            }
        }

        //Excelアドインのインストール
        private void ButtonXLAddinInstall_Click(object sender, RoutedEventArgs e)
        {
            //マルチトレード Excel版 セットアッププログラムの起動
            try
            {
                Process p = new Process();
                // A relative name is resolved by the shell against the working directory, so the
                // bundle must sit there. If it is missing, the click shows why it did not start.
                p.StartInfo.FileName = "MTradeBundle.exe";
                p.Start();
            }
            catch (Exception ex)
            { 
                //起動できなかったことを知らせる
                MessageBox.Show("MTradeBundle.exe を起動できませんでした。\n" + ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        //Pythonのインストール
        private void ButtonPythonInstall_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unlike the bundle handler, a launch failure here shows the user nothing.
                Process p = new Process();
                p.StartInfo.FileName = "msiexec";
                // The package name has no directory, so msiexec looks for it relative to the
                // working directory it inherits from this process.
                p.StartInfo.Arguments = "/i PythonWithLibrariesSetup";
                p.Start();
            }
            catch (Exception)
            {
                //エラーをスルーする
            }
        }
        //.NETのインストール
        private void ButtonNET6Install_Click(object sender, RoutedEventArgs e)
        {

        }
        //.NET6(8)のインストール(64bit)
        private void ButtonNET6_64bitInstall_Click(object sender, RoutedEventArgs e)
        {
            //.NET6 エグセのダウンロードをMicrosoftのホームページから開始するための固定URLは下記リンクに記載されているもの。
            //https://dotnet.microsoft.com/en-us/download/dotnet/6.0
            try
            {
                // Passes the installer address straight to Process.Start.
                Process.Start("https://builds.dotnet.microsoft.com/dotnet/WindowsDesktop/8.0.23/windowsdesktop-runtime-8.0.23-win-x64.exe");
            }
            catch (Exception)
            {
                //エラーをスルーする
            }
        }
        //.NET6(8)のインストール(32bit)
        private void ButtonNET6_32bitInstall_Click(object sender, RoutedEventArgs e)
        {
            //.NET6 エグセのダウンロードをMicrosoftのホームページから開始するための固定URLは下記リンクに記載されているもの。
            //https://dotnet.microsoft.com/en-us/download/dotnet/6.0
            try
            {
                // Same as the 64-bit handler, but with the x86 runtime installer address.
                Process.Start("https://builds.dotnet.microsoft.com/dotnet/WindowsDesktop/8.0.23/windowsdesktop-runtime-8.0.23-win-x86.exe");
            }
            catch (Exception)
            {
                //エラーをスルーする
            }
        }
        //ヘルプ_inAgent APIドキュメントへのリンク
        private void ButtonHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the help guide page in the same way as the runtime download handlers.
                Process.Start("https://help.example/mtrade/ja/guides/getting-started/");
            }
            catch (Exception)
            {
                //エラーをスルーする
            }
        }

        //クローズ
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        //インストールしようとしているPCのOfficeが32bitか64bitかを判定する。
        public static string GetOfficeBit()
        {
            // Reads the 64-bit view first, so on a 64-bit OS the native Click-to-Run key is found
            // without registry redirection.
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))//64bitで開く
            // Both keys are disposed on leaving. If the key exists but has no Platform value, the
            // result is null and the 32-bit view is not tried.
            using (RegistryKey key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Office\ClickToRun\Configuration"))
            if (key != null)
            {
                return key.GetValue("Platform")?.ToString();
            }

            // Reached only when the 64-bit view lacks the key, where a 32-bit install's key may
            // appear under the redirected 32-bit view.
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))//32bitで開く
            using (RegistryKey key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Office\ClickToRun\Configuration"))
            if (key != null)
            {
                return key.GetValue("Platform")?.ToString();
            }

            // An empty string means no Click-to-Run key in either view, which is distinct from the
            // null returned when the key exists without a Platform value.
            return "";
        }

        //判定したExcelバージョンをもとにどのExcelアドインをEXCELのアドオン機能に登録する必要があるかを判定する
        public static string GetAddInName(string szXll32Name, string szXll64Name, string szOfficeVersionKey, double nVersion)
        {
            // Every branch below assigns one of the two given names, so the result is always
            // szXll32Name or szXll64Name.
            string szAddInName = string.Empty;

            // For example, nVersion 12.0 skips all registry reads and yields szXll32Name.
            if (nVersion >= 14.0)
            { //バージョン14.0(EXCEL2010)以後のバージョンであったとき、EXCELアプリケーション自体はそのアプリケーションが本当は何bit化を確認する必要があります。
                // On a 32-bit OS only the 32-bit view exists, so that view is read directly.
                RegistryView registryView = System.Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
                using (RegistryKey msBase = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                // For example, with szOfficeVersionKey "16.0" this opens
                // Software\Microsoft\Office\16.0\Outlook. A missing Bitness value falls back to
                // 32-bit. Both keys are disposed on leaving.
                using (RegistryKey ms = msBase.OpenSubKey(@"Software\Microsoft\Office\" + szOfficeVersionKey + @"\Outlook", false))
                if (ms != null)
                {
                    //明らかにbit判定できた場合
                    var bitness = ms.GetValue("Bitness");
                    // Only the exact string "x64" selects the 64-bit name, and any other value,
                    // such as "x86", selects the 32-bit one.
                    if (bitness != null)
                    {
                        if (bitness.ToString() == "x64")
                        {
                            szAddInName = szXll64Name;
                        }
                        else
                        {
                            szAddInName = szXll32Name;
                        }
                    }
                    else
                    {
                        szAddInName = szXll32Name;
                    }
                }
                else
                {
                    // On a 64-bit OS a missing key in the 64-bit view may still exist in the
                    // 32-bit view, so that view is tried next.
                    if (Environment.Is64BitOperatingSystem == true)
                    {
                        //対象Excelがx86(x32)bit向けであった場合
                        registryView = RegistryView.Registry32;
                        // Trace: nVersion 16.0, key "16.0", 64-bit OS, no Outlook key in the
                        // 64-bit view, and Bitness "x86" here, so the result is szXll32Name.
                        using (RegistryKey ms32Base = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                        using (RegistryKey ms32 = ms32Base.OpenSubKey(@"Software\Microsoft\Office\" + szOfficeVersionKey + @"\Outlook", false))
                        if (ms32 != null)
                        {
                            //明らかにbit判定できた場合
                            var bitness = ms32.GetValue("Bitness");
                            if (bitness != null)
                            {
                                if (bitness.ToString() == "x64")
                                {
                                    szAddInName = szXll64Name;
                                }
                                else
                                {
                                    szAddInName = szXll32Name;
                                }
                            }
                            else
                            {
                                szAddInName = szXll32Name;
                            }
                        }
                        else
                        {
                            //それでも判別できなかったら32bit版をアドインへ登録
                            szAddInName = szXll32Name;
                        }
                    }
                    else
                    {
                        //64bitOS自体ではなく32bitOS環境上では32bit版をアドインへ登録
                        szAddInName = szXll32Name;
                    }
                }
            }
            else
            {
                //バージョン14.0(EXCEL2010)以前のバージョンであったとき、EXCELアプリケーション自体は全て32bit版だけが動く。
                szAddInName = szXll32Name;
            }

            return szAddInName;
        }

        #region #OnPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when at least one handler is attached.
        /// </summary>
        protected void OnPropertyChanged(string propertyName) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// CallerMemberName fills in "Message" when this is called from that property's setter.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Returns false without raising PropertyChanged when the value is unchanged, so
            // bindings are not refreshed needlessly.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
        #endregion

    }

}
