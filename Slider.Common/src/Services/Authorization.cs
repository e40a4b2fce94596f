/*
 * Logs a user in against the corporate server and stores the outcome on disk. Login contacts the
 * server only when the settings report corporate mode. Login_corporate then posts the user name,
 * the first active non-loopback MAC address and an XOR-scrambled password, and reads a status, a
 * tariff and an XOR-scrambled key from the reply. On success it writes a base64 JSON
 * User_Save_data record and a base64 UTC timestamp into the Slider directory, reads the record
 * back, and logs an event while its validity date is still ahead. Authorization is a lazily
 * created singleton, and getOSInfo supplies the OS label stored in the record.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Slider.Common;
using SliderEventLog;
using Convert = System.Convert;
using File = System.IO.File;

namespace Slider.Common.Services
{
    public class Auth
    {
        /// <summary>
        /// Record that is serialized to JSON and base64 and written to USLD.tmp. Login_corporate
        /// fills user, license, valid_until, mac, os, password, slides_remaining and isAdmin, and
        /// leaves the other fields at their defaults.
        /// </summary>
        public class User_Save_data
        {
            public string user;
            public string license;
            /// <summary>
            /// Parsed from the second '/'-separated part of the decrypted server key, and compared
            /// with local time when the record is read back.
            /// </summary>
            public DateTime valid_until;
            public string valid_until_string;
            public string password;
            public int slides_remaining;
            public string bgemoveapikey;
            public string flaticonapikey;
            public object designConcept;
            public string mac;
            public string os;
            public string vPP;
            /// <summary>
            /// Holds the text of the reply's 'admin' token, whatever its JSON type.
            /// </summary>
            public string isAdmin;
        }

        public class Authorization
        {
            private static readonly object syncRoot = new object();
            /// <summary>
            /// Double-checked locking: volatile makes a fully constructed instance visible to other
            /// threads. The second null test inside the lock stops two threads that both saw null
            /// from creating two instances.
            /// </summary>
            private static volatile Authorization instance;

            private Authorization()
            {
            }

            public static Authorization Instance
            {
                get
                {
                    if (instance == null)
                        lock (syncRoot)
                        {
                            if (instance == null) instance = new Authorization();
                        }

                    return instance;
                }
            }

            /// <summary>
            /// Returns null without any network call when the settings are not corporate.
            /// </summary>
            public User_Save_data Login(string email, string password)
            {
                //authorization on corporate server
                if (AppSettings.Settings.Instance.IsCorporative()) return Login_corporate(email, password, true);

                return null;
            }

            
            /// <summary>
            /// Метод авторизовывает пользователя и сохраняет его данные локально
            /// </summary>
            /// <param name="email"></param>
            /// <param name="password"></param>
            /// <param name="manual_mode"></param>
            /// <returns></returns>
            User_Save_data Login_corporate(string email, string password, bool manual_mode = true)
            {
                // Declared outside the request block so that the address sent to the server can
                // also be stored in the saved record.
                var mac = "";

                // XOR key passed to Decrypt for the reply's 'key' field; XOR with the same value
                // twice restores the input.
                ushort secretKey = 15459;
                try
                {
                    // ServicePointManager.SecurityProtocol is process-wide, so forcing TLS 1.2
                    // here also affects every later request in the process.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    var httpWebRequest =
                        (HttpWebRequest)WebRequest.Create(AppSettings.Settings.Instance.GetDomain() + "/get_corp_key");
                    httpWebRequest.ContentType = "application/json";
                    httpWebRequest.Method = "POST";

                    var user = email;

                    var pass = password;
                    using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                    {
                        // Takes the physical address of the first interface that is up and not
                        // loopback, as uppercase hex digits with no separators. With no such
                        // interface the value is null and is serialized as null.
                        var MAC = NetworkInterface.GetAllNetworkInterfaces()
                            .Where(nic => nic.OperationalStatus == OperationalStatus.Up &&
                                          nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                            .Select(nic => nic.GetPhysicalAddress().ToString())
                            .FirstOrDefault();

                        var login_data = new Login_data
                        {
                            user = user,
                            MAC = MAC,
                            password = Encryption.Cryptograph.Instance.Encrypt(pass, user)
                        };
                        mac = MAC;
                        string json = JsonConvert.SerializeObject(login_data);
                        streamWriter.Write(json);
                    }

                    // GetResponse throws a WebException on error status codes, which ends in the
                    // catch below.
                    var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                    using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                    {
                        var result = streamReader.ReadToEnd();

                        // The reply must be a JSON object. A missing 'data' or 'key' field gives
                        // null, the ToObject calls below then throw, and the catch returns null.
                        var jobject = JObject.Parse(result);
                        var status = jobject["data"];
                        var res = JsonConvert.DeserializeObject(result);
                        var license = jobject["tarif"];
                        var mac_server = jobject["key"];

                        // The key is XOR-decrypted with secretKey and split on '/', and only the
                        // second part is used, as the validity date. A key with no '/' throws
                        // IndexOutOfRangeException when that part is read.
                        var _mac_server = Encryption.Cryptograph.Instance.Decrypt(mac_server.ToObject<string>(), secretKey).Split('/');

                        // When the status is false, nothing is written or logged.
                        if (status.ToObject<bool>())
                        {
                            // авторизация прошла успешно
                            var dates = _mac_server[1];

                            // valid_until parsing expects a day, a full English month name and a
                            // four-digit year. Any other shape throws FormatException, and nothing
                            // is written.
                            string str = JsonConvert.SerializeObject(new User_Save_data
                            {
                                user = user,
                                license = license.ToObject<string>(),
                                valid_until = DateTime.ParseExact(dates, "dd MMMM yyyy", CultureInfo.InvariantCulture),
                                mac = mac,
                                os = this.getOSInfo(),
                                password = password,
                                slides_remaining = 999999999,
                                isAdmin = jobject["admin"].ToString()
                            });

                            var localPath = AppSettings.Settings.Instance.GetSliderDirectory();
                            var path = localPath + "\\USLD.tmp";
                            // File.Create overwrites any earlier file, so each successful login
                            // replaces the stored record.
                            using (var fs = File.Create(path))
                            {
                                // The file holds a single line: the JSON as UTF-8 bytes, converted
                                // to base64, and that text written as UTF-8 again. GetBytes adds
                                // no byte-order mark.
                                var dataBytes = new UTF8Encoding(true).GetBytes(Convert.ToBase64String(new UTF8Encoding(true).GetBytes(str)));
                                fs.Write(dataBytes, 0, dataBytes.Length);
                            }

                            path = localPath + "\\USLDUPDATE.tmp";
                            using (var fs = File.Create(path))
                            {
                                // Saves the current UTC time as 'dd.MM.yyyy H:mm:ss' text,
                                // base64-encoded the same way as the record.
                                var dataBytes = new UTF8Encoding(true).GetBytes(Convert.ToBase64String(new UTF8Encoding(true).GetBytes(DateTime.UtcNow.ToString("dd.MM.yyyy H:mm:ss", CultureInfo.InvariantCulture))));
                                fs.Write(dataBytes, 0, dataBytes.Length);
                            }

                            //проверяем срок действия подписки
                            var info = "";

                            path = localPath + "\\USLD.tmp";
                            if (File.Exists(path))
                                using (var sr = File.OpenText(path))
                                {
                                    var line = "";
                                    // Only the last line read is kept, which for the single-line
                                    // file written above is the whole base64 text.
                                    while ((line = sr.ReadLine()) != null)
                                    {
                                        info = line;
                                    }
                                }

                            // Reverses the encoding (base64, then UTF-8 JSON, then
                            // User_Save_data), so the check below uses the date as stored on disk.
                            var loadedData = JObject.Parse(new UTF8Encoding(true).GetString(Convert.FromBase64String(info))).ToObject<User_Save_data>();

                            var date_now = DateTime.Now;

                            // Compares with local time. A validity date ten days ahead gives
                            // TotalDays near 10 and the event is logged, while a past date logs
                            // nothing.
                            var dateResult = loadedData.valid_until - date_now;
                            if (dateResult.TotalDays > 0)
                            {
                                SliderEventLog.Logger.LogEvent("авторизация", true, true);
                            }
                        }
                    }
                }
                catch
                {
                    // Any failure, from a network error to a malformed reply or file I/O, is
                    // swallowed here and yields null.
                    return null;
                }

                return null;
            }

            /// <summary>
            /// Builds a label from Environment.OSVersion. Win32Windows is mapped by minor version
            /// and Win32NT by major version, so major 6 minor 1 gives 'Windows 7'. Any other
            /// platform or unmatched version gives an empty string, with no service pack appended.
            /// </summary>
            public string getOSInfo()
            {
                //Get Operating system information.
                var os = Environment.OSVersion;
                //Get version information about the os.
                var vs = os.Version;

                //Variable to hold our return value
                string operatingSystem = "";

                if (os.Platform == PlatformID.Win32Windows)
                    //This is a pre-NT version of Windows
                    switch (vs.Minor)
                    {
                        case 0:
                            operatingSystem = "95";
                            break;
                        case 10:
                            if (vs.Revision.ToString() == "2222A")
                                operatingSystem = "98SE";
                            else
                                operatingSystem = "98";
                            break;
                        case 90:
                            operatingSystem = "Me";
                            break;
                        default:
                            break;
                    }
                else if (os.Platform == PlatformID.Win32NT)
                    switch (vs.Major)
                    {
                        case 3:
                            operatingSystem = "NT 3.51";
                            break;
                        case 4:
                            operatingSystem = "NT 4.0";
                            break;
                        case 5:
                            if (vs.Minor == 0)
                                operatingSystem = "2000";
                            else
                                operatingSystem = "XP";
                            break;
                        case 6:
                            // Minor 3 and any higher 6.x minor fall through to '8.1'.
                            if (vs.Minor == 0)
                                operatingSystem = "Vista";
                            else if (vs.Minor == 1)
                                operatingSystem = "7";
                            else if (vs.Minor == 2)
                                operatingSystem = "8";
                            else
                                operatingSystem = "8.1";
                            break;
                        case 10:
                            operatingSystem = "10";
                            break;
                        default:
                            break;
                    }

                //Make sure we actually got something in our OS check
                //We don't want to just return " Service Pack 2" or " 32-bit"
                //That information is useless without the OS version.
                if (operatingSystem != "")
                {
                    //Got something.  Let's prepend "Windows" and get more info.
                    operatingSystem = "Windows " + operatingSystem;
                    //See if there's a service pack installed.
                    if (os.ServicePack != "")
                        //Append it to the OS name.  i.e. "Windows XP Service Pack 3"
                        operatingSystem += " " + os.ServicePack;
                }

                //Return the information we've gathered.
                return operatingSystem;
            }
        }

        /// <summary>
        /// Request body for get_corp_key; the field names user, password and MAC become the JSON
        /// keys.
        /// </summary>
        private class Login_data
        {
            public string user;
            public string password;
            public string MAC;
        }
    }
}
