/*
 * Settings for one SFTP connection: a platform key naming the client service, the server address
 * and login, and a private key file found under the SSH folder.
 */
namespace Valrelio.ScheduledTaskSystem.Model.Config;

/// <summary>
///     SFTP配置
/// </summary>
public class SFTPConfig
{
    /// <summary>
    ///     平台(客户端的服务键)
    /// </summary>
    public string Platform { get; set; } = string.Empty;

    public string Host { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to 0 when configuration gives no value; nothing here checks the range.
    /// </summary>
    public int Port { get; set; }

    public string UserName { get; set; } = string.Empty;

    /// <summary>
    ///     私钥文件(相对于SSH目录)
    /// </summary>
    public string KeyFilePath { get; set; } = string.Empty;
}
