/*
 * Decides whether the plugin is licensed by looking up this machine's first active Ethernet or
 * Wi-Fi MAC address in the MySQL table SerialNumbers_gh, and offers an activation dialog when the
 * lookup fails. InitializeAsync runs one shared initialization task that queries the database,
 * stores the answer in the static _isLicensed flag, writes a "Licensed" or "NotLicensed" cache
 * file in the temp folder, and opens the dialog on a negative result. IsLicensed and
 * IsLicensedAsync start that initialization on first use and then return the flag.
 * ActivateSerialAsync binds an unused serial to this MAC, keeps the serial Base64-encoded through
 * Settings, and sets the flag and the cache. Messages go through the replaceable LogAction
 * delegate: level 1 for exceptions, 2 when the MAC is not activated, 3 when it is.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using MySql.Data.MySqlClient;
using System.Text;
using System.IO;
using System.Runtime.ExceptionServices;

namespace QuateTia
{
    public static class GH_PluginLicenseManager
    {
        // 日志委托 - 由外部设置具体实现
        public static Action<string, int> LogAction { get; set; } = DefaultLogger;
        
        // 默认日志实现
        private static void DefaultLogger(string message, int logLevel)
        {
            // 默认输出到控制台
            Console.WriteLine($"[LogLevel {logLevel}] {message}");
        }
        
        // 许可证状态标志
        private static bool _isLicensed = false;
        /// <summary>
        /// Set to true once InitializeInternalAsync finishes, on success or on failure, so
        /// IsLicensed and IsLicensedAsync do not run the check again.
        /// </summary>
        private static bool _isInitialized = false;
        /// <summary>
        /// Holds the initialization that is still running, so a concurrent caller of
        /// InitializeAsync awaits the same work instead of starting a second check. The finally
        /// block in InitializeInternalAsync sets it back to null.
        /// </summary>
        private static Task _initializationTask = null;
        
        // 获取缓存文件路径
        private static string GetCacheFilePath()
        {
            // The cache has a fixed name in the user's temp folder, so every process run by the
            // same user shares it.
            string tempPath = Path.GetTempPath();
            string fileName = "QuateTia_LicenseCache.tmp";
            return Path.Combine(tempPath, fileName);
        }
        
        // 异步初始化许可证状态
        public static async Task InitializeAsync()
        {
            // 防止多次初始化
            if (_isInitialized || _initializationTask != null)
            {
                // A caller that arrives while the check is running waits for it to finish. A
                // caller that arrives after it has finished returns at once.
                if (_initializationTask != null)
                    await _initializationTask;
                return;
            }
            
            _initializationTask = InitializeInternalAsync();
            try
            {
                await _initializationTask;
            }
            catch (Exception ex)
            {
                // InitializeInternalAsync rethrows after it has already marked itself initialized
                // and unlicensed. The exception stops here, so callers simply read _isLicensed as
                // false.
                LogAction($"许可证初始化发生异常: {ex.Message}", 1);
            }
        }
        
        // 内部初始化方法
        private static async Task InitializeInternalAsync()
        {
            try
            {
                // 优先尝试读取本地文件缓存
                string cacheFilePath = GetCacheFilePath();
                
                // Both branches ask the database. With a cache file present, a positive answer
                // leaves the file as it is. Without one, a positive answer creates it with
                // "Licensed". Either way, a negative answer writes "NotLicensed".
                if (File.Exists(cacheFilePath))
                {
                    string cachedStatus = await ReadFileAsync(cacheFilePath);

                    // 获取当前设备的MAC地址
                    string currentMacAddress = GetMacAddress();
                    
                    // 检查当前设备是否在远程数据库中已激活
                    bool isActivatedInDb = await CheckMacAddressActivatedAsync(currentMacAddress);
                    _isLicensed = isActivatedInDb;
                    
                    if (_isLicensed)
                    {
                        LogAction("当前设备MAC地址已在数据库中激活", 3);
                    }
                    else
                    {
                        // The dialog is shown through ShowLicenseFormAsync on a thread-pool
                        // thread, and initialization awaits that call before it marks itself done.
                        LogAction("MAC地址未在数据库中激活，需要激活", 2);
                        // 更新缓存为未激活状态
                        await UpdateCacheFileAsync(false);
                        // 显示激活窗口
                        await Task.Run(() => ShowLicenseFormAsync());
                    }
                }
                else
                {
                    // 缓存文件不存在，执行完整MAC地址检查
                    string currentMacAddress = GetMacAddress();
                    bool isActivatedInDb = await CheckMacAddressActivatedAsync(currentMacAddress);
                    _isLicensed = isActivatedInDb;
                    
                    if (_isLicensed)
                    {
                        LogAction("当前设备MAC地址已在数据库中激活，创建缓存", 3);
                        await UpdateCacheFileAsync(true);
                    }
                    else
                    {
                        LogAction("MAC地址未在数据库中激活，显示激活窗口", 2);
                        await UpdateCacheFileAsync(false);
                        await Task.Run(() => ShowLicenseFormAsync());
                    }
                }
                
                // Reached by both branches, but only after any activation dialog call has
                // returned.
                _isInitialized = true;
            }
            catch (Exception ex)
            {
                // On any exception the plugin counts as unlicensed. The cache is reset, the dialog
                // is offered, and initialization is still marked done so later calls do not retry.
                // InitializeAsync catches the rethrown exception.
                LogAction($"许可证初始化发生异常: {ex.Message}", 1);
                _isLicensed = false;
                await UpdateCacheFileAsync(false);
                await Task.Run(() => ShowLicenseFormAsync());
                _isInitialized = true;
                throw;
            }
            finally
            {
                // Clearing the task leaves _isInitialized as the only guard once the check has
                // finished.
                _initializationTask = null;
            }
        }
        
        // 异步读取文件内容
        private static async Task<string> ReadFileAsync(string filePath)
        {
            using (StreamReader reader = new StreamReader(filePath))
            {
                // Surrounding whitespace and newlines are removed from the stored word.
                return (await reader.ReadToEndAsync()).Trim();
            }
        }
        
        // 数据库连接字符串（请根据实际情况修改）
        private static readonly string ConnectionString = "Server=db.licensing.example;Database=YOUR_DATABASE;Uid=YOUR_USER;Pwd=YOUR_PASSWORD;SslMode=Required;";
        
        // 检查MAC地址是否在数据库中激活
        private static async Task<bool> CheckMacAddressActivatedAsync(string macAddress)
        {
            // A null or empty address counts as not activated, and no connection is opened. The
            // fallback text returned by GetMacAddress is not empty, so it is still queried.
            if (string.IsNullOrEmpty(macAddress))
                return false;
                
            try
            {
                using (MySqlConnection conn = new MySqlConnection(ConnectionString))
                {
                    await conn.OpenAsync();
                    // Counts the active rows bound to this MAC. Any count above zero means
                    // licensed; for example, a count of 2 returns true.
                    string query = "SELECT COUNT(*) FROM SerialNumbers_gh WHERE MACAddress = @MACAddress AND IsActive = TRUE";
                    
                    using (MySqlCommand cmd = new MySqlCommand(query, conn))
                    {
                        cmd.Parameters.AddWithValue("@MACAddress", macAddress);
                        int count = Convert.ToInt32(await cmd.ExecuteScalarAsync());
                        return count > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                // Connection or query failures are logged and treated as not activated, so an
                // unreachable server leaves the plugin unlicensed.
                LogAction($"检查MAC地址激活状态时发生错误: {ex.Message}", 1);
                return false;
            }
        }
        
        /// <summary>
        /// Blocks the caller until initialization has finished, by running InitializeAsync on the
        /// thread pool and waiting on it.
        /// </summary>
        public static bool IsLicensed()
        {
            // 如果尚未初始化，先初始化
            if (!_isInitialized)
            {
                // 使用内联方式确保初始化完成
                Task.Run(async () => await InitializeAsync()).Wait();
            }
            
            return _isLicensed;
        }
        
        // 异步获取许可证状态（推荐使用）
        public static async Task<bool> IsLicensedAsync()
        {
            // The awaiting version of IsLicensed, which does not block the calling thread.
            if (!_isInitialized)
            {
                await InitializeAsync();
            }
            
            return _isLicensed;
        }

        // 供按钮调用的入口
        public static void ShowLicenseFormAsync()
        {
            // Hosts the modal dialog in one of two ways. If the application has an active form,
            // the dialog is run on that form's UI thread. Otherwise a dedicated thread creates a
            // hidden host form and its own message loop. The catch only covers errors raised while
            // dispatching.
            try
            {
                // 检查是否在UI线程中，使用线程安全的方式创建窗口
                if (Form.ActiveForm != null)
                {
                    // 如果主窗口存在，直接在其UI线程中创建子窗口
                    Form parentForm = Form.ActiveForm;
                    // Invoke returns once the async delegate yields. That happens after ShowDialog
                    // closes and ActivateSerialAsync reaches its first await.
                    parentForm.Invoke(new Action(async () =>
                    {
                        using (var licenseForm = new LicenseActivationForm())
                        {
                            var result = licenseForm.ShowDialog(parentForm);
                            // Only an OK result leads to activation. Cancelling or closing the
                            // dialog does nothing further.
                            if (result == DialogResult.OK)
                            {
                                await ActivateSerialAsync(licenseForm.EnteredSerial);
                            }
                        }
                    }));
                }
                else
                {
                    // 如果没有主窗口，使用一个隐藏的窗口作为父窗口
                    Task customWindowTask = Task.Factory.StartNew<Task>(() =>
                    {
                        // LongRunning gives this work its own thread, because Application.Run
                        // below keeps that thread busy in a message loop.
                        Form tempForm = new Form();
                        try
                        {
                            tempForm.Visible = false;
                            tempForm.ShowInTaskbar = false;
                            // Opening the dialog from Load makes it run inside the message loop
                            // that Application.Run starts on this thread.
                            tempForm.Load += async (s, e) =>
                            {
                                using (var licenseForm = new LicenseActivationForm())
                                {
                                    var result = licenseForm.ShowDialog(tempForm);
                                    if (result == DialogResult.OK)
                                    {
                                        await ActivateSerialAsync(licenseForm.EnteredSerial);
                                    }
                                }
                                // Runs after the dialog closes and any activation has finished.
                                // Closing the hidden host ends Application.Run, and the finally
                                // block then disposes it.
                                tempForm.Close();
                            };
                            Application.Run(tempForm);
                        }
                        finally
                        {
                            tempForm?.Dispose();
                        }
                        return Task.CompletedTask;
                    }, TaskCreationOptions.LongRunning);
                }
            }
            catch (Exception ex)
            {
                LogAction($"显示许可证激活窗体时发生错误: {ex.Message}", 1);
                // Dispatch failures are reported both to the log and to the user.
                MessageBox.Show($"显示激活窗口失败: {ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // 异步激活序列号
        public static async Task ActivateSerialAsync(string serial)
        {
            // A blank or whitespace-only serial is rejected before any database work.
            if (string.IsNullOrWhiteSpace(serial))
            {
                MessageBox.Show("序列号不能为空", "激活失败", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            
            // 獲取本地設備的MAC地址作為唯一標識符
            string macAddress = GetMacAddress() ?? string.Empty;
            
            // 獲取電腦名稱
            string computerName = Environment.MachineName ?? string.Empty;
            
            // 獲取當前時間
            DateTime activationTime = DateTime.Now;
            
            try
            {
                using (MySqlConnection conn = new MySqlConnection(ConnectionString))
                {
                    // 异步打开数据库连接
                    await conn.OpenAsync();
                    
                    // SQL语句：更新序列號為激活狀態，並添加激活信息
                    string updateQuery = @"UPDATE SerialNumbers_gh
                                           SET IsActive = TRUE, 
                                               MACAddress = @MACAddress, 
                                               ComputerName = @ComputerName, 
                                               ActivationTime = @ActivationTime 
                                           WHERE UPPER(SerialNumber) = @SerialNumber AND IsActive = FALSE";
                    
                    // Matches serials without regard to case, by uppercasing both sides, and only
                    // rows that are still inactive. A serial already activated on any machine
                    // therefore affects zero rows.
                    using (MySqlCommand cmd = new MySqlCommand(updateQuery, conn))
                    {
                        // 添加参数以防止SQL注入攻击
                        cmd.Parameters.AddWithValue("@MACAddress", macAddress);
                        cmd.Parameters.AddWithValue("@ComputerName", computerName);
                        cmd.Parameters.AddWithValue("@ActivationTime", activationTime);
                        // Example: the input " ab-12 " becomes "AB-12", which matches a stored
                        // "Ab-12".
                        cmd.Parameters.AddWithValue("@SerialNumber", serial.Trim().ToUpper());
                        
                        // 执行更新
                        int rowsAffected = await cmd.ExecuteNonQueryAsync();
                        // The row count is the only sign of success. Zero means no inactive serial
                        // matched.
                        if (rowsAffected > 0)
                        {
                            // 激活成功
                            SaveLicense(serial);
                            // The serial is saved first, then the in-memory flag and the cache are
                            // updated, so the current session and later sessions both see the
                            // activation.
                            _isLicensed = true;
                            await UpdateCacheFileAsync(true);
                            MessageBox.Show("激活成功！插件已授权。", "成功", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        else
                        {
                            // 激活失败
                            MessageBox.Show("激活失败，序列号可能已被使用。", "激活失败", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogAction($"激活序列号时发生错误: {ex.Message}", 1);
                MessageBox.Show($"激活发生错误: {ex.Message}", "激活失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        
        // 更新缓存文件
        private static async Task UpdateCacheFileAsync(bool isLicensed)
        {
            try
            {
                string cacheFilePath = GetCacheFilePath();
                using (StreamWriter writer = new StreamWriter(cacheFilePath, false))
                {
                    // Replaces the whole file, because append is false, with one of the two status
                    // words.
                    await writer.WriteAsync(isLicensed ? "Licensed" : "NotLicensed");
                }
            }
            catch (Exception ex)
            {
                // A failed cache write is only logged. The in-memory flag is not changed.
                LogAction($"更新缓存文件时发生错误: {ex.Message}", 1);
            }
        }
        
        // 获取设备MAC地址
        private static string GetMacAddress()
        {
            // 注意：此方法在任何线程中都支持，因为它是同步操作
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Returns the first interface in enumeration order that is up and is Ethernet or
                // Wi-Fi. PhysicalAddress.ToString gives uppercase hex with no separators, for
                // example "001A2B3C4D5E".
                if (nic.OperationalStatus == OperationalStatus.Up &&
                    (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                    nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211))
                {
                    return nic.GetPhysicalAddress().ToString();
                }
            }
            // Returned when no interface qualifies, and then passed to the database lookup as it
            // is.
            return "未知";
        }

        // 存储加密后的序列号
        private static void SaveLicense(string serial)
        {
            // 加密序列号
            string encryptedSerial = EncryptSerial(serial);
            // LoadSavedSerial reads this same key.
            Settings.SetString("GH_Plugin.LicenseSerial", encryptedSerial);
        }
        
        // 序列号加密
        private static string EncryptSerial(string serial)
        {
            // Produces Base64 of the UTF-8 bytes, which DecryptSerial reverses. For example, "AB"
            // becomes "QUI=".
            byte[] bytes = Encoding.UTF8.GetBytes(serial);
            return Convert.ToBase64String(bytes);
        }
        
        // 序列号解密
        private static string DecryptSerial(string encryptedSerial)
        {
            try
            {
                // Text that is not valid Base64 throws here and comes back as an empty string.
                byte[] bytes = Convert.FromBase64String(encryptedSerial);
                return Encoding.UTF8.GetString(bytes);
            }
            catch (Exception ex)
            {
                LogAction($"解密序列号时发生异常: {ex.Message}", 1);
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns an empty string if no serial has been saved.
        /// </summary>
        private static string LoadSavedSerial()
        {
            // 同步读取设置，但设计为快速操作
            return Settings.GetString("GH_Plugin.LicenseSerial", "");
        }
    }
}
