/*
 * Supplies the installer's user-facing texts in two languages: each property returns Chinese text
 * when the UI culture is Chinese (PRC) and English otherwise. Several strings are composite format
 * templates whose {0} and {1} placeholders the caller fills, for example with string.Format. The
 * language is fixed once per process, when the class is initialized.
 */
using System.Threading;

namespace BelsaRen.Common
{
    static class Localization
    {
        /// <summary>
        /// 2052 is the Windows locale identifier for Chinese (PRC), so other Chinese cultures such
        /// as zh-TW (1028) get English. The value is read once, so a later change of the thread's
        /// UI culture does not switch the language.
        /// </summary>
        public static readonly bool IsChinese =
             Thread.CurrentThread.CurrentUICulture.LCID == 2052;

        public static string DialogTitleText
            => IsChinese ? "坚果文赋安装器" : "Scholingo Installer";

        public static string PreparingToDownload
            => IsChinese ? "正在准备下载坚果文赋客户端..." : "Preparing to download Scholingo client...";

        /// <summary>
        /// Template with two slots: {0} is the percent downloaded and {1} the speed text, which the
        /// template follows with "/s". For example, 42 and "1.2 MB" give "downloaded: 42%  speed:
        /// 1.2 MB/s".
        /// </summary>
        public static string ProgressDownloadingText
            => IsChinese
                ? "正在下载坚果文赋客户端... 已下载：{0}%  速度：{1}/s"
                : "Downloading Scholingo client... downloaded: {0}%  speed: {1}/s";

        public static string InstallingText
            => IsChinese ? "正在安装坚果文赋客户端..." : "Installing Scholingo client...";

        public static string VerifyingDownloadedFileText
            => IsChinese ? "正在验证已下载文件..." : "Verifying downloaded file...";

        public static string InstallSuccess
            => IsChinese ? "安装成功" : "Install success";

        /// <summary>
        /// {0} receives the failure reason, and DownloadFailed below follows the same pattern.
        /// </summary>
        public static string InstallFailed
            => IsChinese ? "安装失败：{0}" : "Install failed: {0}";

        public static string DownloadFailed
            => IsChinese ? "下载失败：{0}" : "Download failed: {0}";

        public static string ContactService
            => IsChinese ? "如有问题，请联系客服。" : "If you have any questions, please contact Customer Support.";

        public static string NetWorkDisconnected
            => IsChinese
                ? "无法连接至服务器，请检查您的网络设置后重试。"
                : "Server cannot be connected, please check your network settings and retry.";

        public static string UninstallClientTipTitle
            => IsChinese ? "取消安装客户端" : "Cancel installation";

        public static string UninstallClientTipContent
            => IsChinese ? "您确定要取消安装坚果文赋客户端吗？" : "Are you sure you want to cancel installation?";

        public static string SignatureNotValid
            => IsChinese ? "文件签名无效，请尝试重新下载。" : "Signature of the downloaded file is invalid, please try download it again.";

        public static string UnableVerifySignature
            => IsChinese ? "无法验证已下载文件的签名，请与客服联系寻求帮助。" : "Unable to verify signature, please contact Support for assistance.";

        public static string LaunchButtonText
            => IsChinese ? "启动" : "Launch";

        public static string RetryButtonText
            => IsChinese ? "重试" : "Retry";

        public static string PackLogsButtonText
            => IsChinese ? "打包日志" : "Pack Logs";

        public static string PackLogsDialogTitle
            => IsChinese ? "打包坚果文赋日志" : "Package Scholingo Log";

        /// <summary>
        /// {0} is placed between the fixed prefix and the .zip extension.
        /// </summary>
        public static string PackLogsFileName
            => IsChinese ? "坚果文赋安装日志_{0}.zip" : "Scholingo_Install_Logs_{0}.zip";

        public static string UnsupportSystem
            => IsChinese ? "您的系统不支持坚果文赋客户端，请使用网页版!" : "Unsupported system for the Scholingo client. Please use the web version.";

        public static string MessageBoxButton_Ok
            => IsChinese ? "确定" : "Ok";

        public static string MessageBoxButton_Yes
            => IsChinese ? "是" : "Yes";

        public static string MessageBoxButton_No
            => IsChinese ? "否" : "No";

        /// <summary>
        /// {0} receives the directory path, which appears inside the quotes.
        /// </summary>
        public static string CreateDirectoryFailed
            => IsChinese ? "创建路径\"{0}\"失败，请更改安装路径！" : "Failed to create directory \"{0}\", please change the installation path.";

        /// <summary>
        /// These four messages end with the numeric Windows Installer result code in parentheses,
        /// so the code stays visible in either language.
        /// </summary>
        public static string ERROR_INSTALL_FAILURE
            => IsChinese ? "坚果文赋 的一个较新版本已经安装在这台计算机上。(1603)" : "Another newer version of this product is already installed.(1603)";

        public static string ERROR_INSTALL_ALREADY_RUNNING
            => IsChinese ? "另一个安装正在进行中，在继续此安装之前请先完成其他安装。(1618)" : "Another installation is already in progress. Complete that installation before proceeding with this install.(1618)";

        public static string ERROR_INSTALL_PACKAGE_REJECTED
            => IsChinese ? "系统策略禁止此安装，请联系您的系统管理员。(1625)" : "This installation is forbidden by system policy. Contact your system administrator.(1625)";

        public static string ERROR_SUCCESS_REBOOT_REQUIRED
            => IsChinese ? "安装已经成功。但需要系统重新启动后，更改才会生效。(3010)" : "The requested operation is successful. Changes will not be effective until the system is rebooted.(3010)";
    }
}
