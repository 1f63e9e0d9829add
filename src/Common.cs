/*
 * Static helpers shared by UCenter and UCenterHttpModule. One tests whether a dotted IPv4 string
 * is in a private range, one finds the client address, and one opens the config file that sits
 * beside the DLL. The first two are combined to choose between the inner and outer server
 * addresses.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.IO;
using System.Web;

namespace BrileTra
{
    public class Common
    {
        /// <summary>
        /// 验证IP是否为内网IP
        /// </summary>
        /// <param name="Ip">ip</param>
        /// <returns>true 是内网ip </returns>
        public static bool IsNeiWang(string Ip)
        {

            // The pattern admits only four dot-separated octets of 0 to 255. Anything else,
            // including an empty string, returns false; a null argument throws instead.
            if (System.Text.RegularExpressions.Regex.IsMatch(Ip, @"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$"))
            {
                string[] ips = Ip.Split('.');
                if (ips.Length == 4)
                {
                    // The regex already bounds every octet, so these parses succeed and the 10 and
                    // 192.168 range tests always pass. Only the 172 branch filters: a second octet
                    // of 20 gives true, and 32 gives false.
                    int ip2 = -1, ip3 = -1, ip4 = -1;
                    int.TryParse(ips[1], out ip2);
                    int.TryParse(ips[2], out ip3);
                    int.TryParse(ips[3], out ip4);
                    // ips[0]==10  ================================================================ 
                    if (ips[0] == "10")
                    {
                        // 10.0.0.1 - 10.255.255.254  
                        if (ip2 >= 0 && ip2 <= 255 && ip3 >= 0 && ip3 <= 255 && ip4 >= 0 && ip4 <= 255)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (ips[0] == "172")
                    {
                        // 172.16.0.1 - 172.31.255.254 
                        if (ip2 >= 16 && ip2 <= 31 && ip3 >= 0 && ip3 <= 255 && ip4 >= 0 && ip4 <= 255)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }

                    }
                    else if (ips[0] == "192" && ips[1] == "168")
                    {
                        // 192.168.0.1 - 192.168.255.254  
                        if (ip3 >= 0 && ip3 <= 255 && ip4 >= 0 && ip4 <= 255)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public static string GetClientIp(HttpRequest req)
        {
            // X-Forwarded-For is used whenever it is present. For a comma-separated list, only the
            // first entry is returned, trimmed, so "a, b" yields "a".
            string ip = req.ServerVariables["HTTP_X_FORWARDED_FOR"];
            if (ip == null || ip == "")
            {
                ip = req.ServerVariables["REMOTE_ADDR"];
            }
            //取第一个IP（假设：代理服务器是严格按IP截取顺序添加IP的）
            return ip.Split(',')[0].Trim();
        }



        public static System.Configuration.Configuration CurrentDllConfiguration
        {
            get
            {
                // Each read builds a new map and opens the file again; nothing is cached.
                ExeConfigurationFileMap configFileMap = new ExeConfigurationFileMap();
                configFileMap.ExeConfigFilename = DllConfigFilePath;
                return ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None);
            }
        }

        private static string DllConfigFilePath
        {
            get
            {
                // The folder comes from the calling assembly's CodeBase, converted to a local
                // path. The file is that assembly's simple name plus ".dll.config", so an assembly
                // named X reads X.dll.config.
                Assembly dllAssembly = Assembly.GetCallingAssembly();
                Uri path = new Uri(Path.GetDirectoryName(new Uri(dllAssembly.CodeBase).LocalPath));

                return Path.Combine(path.LocalPath, dllAssembly.GetName().Name + ".dll.config");
            }
        }




    }
}
