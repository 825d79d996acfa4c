// Stand-in for Rebex.Net.SshPrivateKey and SshHostKeyAlgorithm: loads a private key through SSH.NET; generates DSA or RSA keys with the framework's cryptography and saves them as traditional PEM (DES-EDE3-CBC encrypted when a passphrase is given).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Renci.SshNet;
using Renci.SshNet.Security;

namespace Rebex.Net
{
    public enum SshHostKeyAlgorithm { RSA, DSS }

    public class SshPrivateKey
    {
        // PEM label and DER body of a generated key; a loaded key has none
        private readonly string _label;
        private readonly byte[] _der;

        public SshPrivateKey(string path, string password)
        {
            using (FileStream stream = File.OpenRead(path))
                KeyFile = new PrivateKeyFile(stream, password);
        }

        private SshPrivateKey(string label, byte[] der)
        {
            _label = label;
            _der = der;
            using (MemoryStream stream = new MemoryStream(Encoding.ASCII.GetBytes(ToPem(null))))
                KeyFile = new PrivateKeyFile(stream);
        }

        internal PrivateKeyFile KeyFile { get; private set; }

        public static SshPrivateKey Generate(SshHostKeyAlgorithm algorithm, int keySize)
        {
            switch (algorithm)
            {
                case SshHostKeyAlgorithm.DSS:
                    using (DSACryptoServiceProvider dsa = new DSACryptoServiceProvider(keySize))
                    {
                        DSAParameters p = dsa.ExportParameters(true);
                        return new SshPrivateKey("DSA", DerSequence(new byte[1], p.P, p.Q, p.G, p.Y, p.X));
                    }
                case SshHostKeyAlgorithm.RSA:
                    using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(keySize))
                    {
                        RSAParameters p = rsa.ExportParameters(true);
                        return new SshPrivateKey("RSA", DerSequence(new byte[1], p.Modulus, p.Exponent, p.D, p.P, p.Q, p.DP, p.DQ, p.InverseQ));
                    }
                default:
                    throw new ArgumentOutOfRangeException("algorithm", algorithm, "Unsupported key algorithm.");
            }
        }

        // the SSH public key blob, as an authorized_keys line holds it in base64
        public byte[] GetPublicKey()
        {
            return PublicKeyAlgorithm().Data;
        }

        public void Save(string path, string password)
        {
            // Only a key made by Generate can be saved in this stub, because a loaded key keeps no
            // DER body; Rebex's SshPrivateKey can also save a key it loaded from a file.
            if (_der == null)
                throw new InvalidOperationException("Only a generated key can be saved.");
            File.WriteAllText(path, ToPem(password));
            // OpenSSH uses a private key file only when no one else may read it; a \ in the path is a separator here (MONO_IOMAP)
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                chmod(path.Replace('\\', '/'), Convert.ToInt32("600", 8));
        }

        // one line in OpenSSH's public key format
        public void SavePublicKey(string path)
        {
            File.WriteAllText(path, PublicKeyAlgorithm().Name + " " + Convert.ToBase64String(GetPublicKey()) + "\n");
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int chmod(string path, int mode);

        // SSH.NET lists an RSA key under its SHA-2 signature names too; the key's own type is ssh-rsa
        private HostAlgorithm PublicKeyAlgorithm()
        {
            return KeyFile.HostKeyAlgorithms.OrderBy(a => a.Name == "ssh-rsa" ? 0 : 1).First();
        }

        private string ToPem(string password)
        {
            StringBuilder pem = new StringBuilder("-----BEGIN " + _label + " PRIVATE KEY-----\n");
            byte[] body = _der;
            if (!string.IsNullOrEmpty(password))
            {
                byte[] iv = new byte[8];
                using (RandomNumberGenerator random = RandomNumberGenerator.Create())
                    random.GetBytes(iv);
                using (TripleDES des = TripleDES.Create())
                {
                    des.Mode = CipherMode.CBC;
                    des.Padding = PaddingMode.PKCS7;
                    des.Key = BytesToKey(Encoding.UTF8.GetBytes(password), iv, 24);
                    des.IV = iv;
                    using (ICryptoTransform encryptor = des.CreateEncryptor())
                        body = encryptor.TransformFinalBlock(_der, 0, _der.Length);
                }
                pem.Append("Proc-Type: 4,ENCRYPTED\nDEK-Info: DES-EDE3-CBC," + BitConverter.ToString(iv).Replace("-", "") + "\n\n");
            }
            string base64 = Convert.ToBase64String(body);
            for (int i = 0; i < base64.Length; i += 64)
                pem.Append(base64.Substring(i, Math.Min(64, base64.Length - i))).Append('\n');
            return pem.Append("-----END " + _label + " PRIVATE KEY-----\n").ToString();
        }

        // OpenSSL's EVP_BytesToKey with MD5 and one round, as traditional PEM encryption uses it
        private static byte[] BytesToKey(byte[] password, byte[] salt, int length)
        {
            List<byte> key = new List<byte>();
            byte[] block = new byte[0];
            using (MD5 md5 = MD5.Create())
            {
                while (key.Count < length)
                {
                    block = md5.ComputeHash(block.Concat(password).Concat(salt).ToArray());
                    key.AddRange(block);
                }
            }
            return key.Take(length).ToArray();
        }

        // DER SEQUENCE of unsigned big-endian INTEGERs
        private static byte[] DerSequence(params byte[][] integers)
        {
            MemoryStream body = new MemoryStream();
            foreach (byte[] value in integers)
            {
                int skip = 0;
                while (skip < value.Length - 1 && value[skip] == 0)
                    skip++;
                bool pad = (value[skip] & 0x80) != 0;
                body.WriteByte(2);
                WriteDerLength(body, value.Length - skip + (pad ? 1 : 0));
                if (pad)
                    body.WriteByte(0);
                body.Write(value, skip, value.Length - skip);
            }
            MemoryStream sequence = new MemoryStream();
            sequence.WriteByte(0x30);
            WriteDerLength(sequence, (int)body.Length);
            body.WriteTo(sequence);
            return sequence.ToArray();
        }

        private static void WriteDerLength(Stream stream, int length)
        {
            if (length < 0x80)
            {
                stream.WriteByte((byte)length);
                return;
            }
            byte[] bytes = new[] { (byte)(length >> 24), (byte)(length >> 16), (byte)(length >> 8), (byte)length }.SkipWhile(b => b == 0).ToArray();
            stream.WriteByte((byte)(0x80 | bytes.Length));
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
