/*
 * Supplies shared behaviour through default interface methods, which can be called only on a
 * reference typed as ISystemFingerprint. GetInfo fills the four properties from the implementer's
 * CPU and motherboard getters and from Environment. GetHashString serializes the object to XML and
 * returns the MD5 digest of those bytes as hex. GetInfo has to run first for the hash to reflect
 * the machine rather than null properties.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace VALVINOR.Engine.Fingerprint
{
    public interface ISystemFingerprint
    {
        public string Cpu { get; set; }
        public string Motherboard { get; set; }
        public string OperatingSystem { get; set; }
        public string Username { get; set; }

        string GetMotherboardId();
        string GetCpuId();
        public void GetInfo()
        {
            Cpu = GetCpuId();
            Motherboard = GetMotherboardId();
            Username = GetUsername();
            OperatingSystem = GetOperationSystem();
        }

        /// <summary>
        /// MD5 yields 16 bytes, and "X2" writes each one as two uppercase hex digits, for example
        /// 10 as "0A", giving 32 characters.
        /// </summary>
        public string GetHashString()
        {
            var data = ObjectToByteArray(this);
            var md5 = MD5.HashData(data);
            var sb = new StringBuilder();
            foreach (var byteMD5 in md5)
                sb.Append(byteMD5.ToString("X2"));
            return sb.ToString();
        }

        internal static string GetOperationSystem()
        {
            // Gives the PlatformID name, for example "Win32NT" or "Unix".
            return Environment.OSVersion.Platform.ToString();
        }

        internal static string GetUsername()
        {
            // Produces "domain\name".
            return string.Format("{0}\\{1}", Environment.UserDomainName, Environment.UserName);
        }

        private byte[] ObjectToByteArray(object obj)
        {
            // XmlSerializer takes the runtime type, so the implementation needs a public
            // parameterless constructor; its public read-write properties, including the four
            // strings, form the hashed data.
            XmlSerializer xmlSerializer = new XmlSerializer(GetType());
            var stream = new System.IO.MemoryStream();
            xmlSerializer.Serialize(stream, obj);
            return stream.ToArray();
        }
    }
}
