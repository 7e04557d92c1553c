using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.ServiceModel.Channels;
using System.Text;

namespace CyvaVel.WcfCommon
{
    /// <summary>
    /// AES encryption of a written message. The content of the named element (or, when the element
    /// is not found, the whole message) is replaced by an EncryptedData element holding
    /// base64(IV + ciphertext); DecryptBuffer finds that element and puts the plain bytes back, so
    /// one call undoes every mode. Both ends derive the key from the appSettings value
    /// "ContentEncryptionKey" (a built-in passphrase when it is absent).
    /// </summary>
    public static class ClientCryptographer
    {
        private const string EncryptedStart = "<EncryptedData xmlns=\"urn:CyvaVel.WcfCommon:encryption\">";
        private const string EncryptedEnd = "</EncryptedData>";
        private static readonly byte[] Salt = Encoding.ASCII.GetBytes("CyvaVel.WcfCommon");
        private static byte[] key;

        private static byte[] Key
        {
            get
            {
                if (key == null)
                {
                    string passphrase = ConfigurationManager.AppSettings["ContentEncryptionKey"];
                    if (string.IsNullOrEmpty(passphrase))
                    {
                        passphrase = "CyvaVel.WcfCommon.ContentEncryption";
                    }
                    using (var derive = new Rfc2898DeriveBytes(passphrase, Salt, 1000))
                    {
                        key = derive.GetBytes(32);
                    }
                }
                return key;
            }
        }

        public static ArraySegment<byte> EncryptBuffer(ArraySegment<byte> buffer, BufferManager bufferManager, int messageOffset, string elementName)
        {
            int start, end;
            if (!FindContent(buffer, elementName, out start, out end))
            {
                start = buffer.Offset;
                end = buffer.Offset + buffer.Count;
            }
            byte[] cipher;
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                aes.GenerateIV();
                using (var ms = new MemoryStream())
                {
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(buffer.Array, start, end - start);
                    }
                    cipher = ms.ToArray();
                }
            }
            byte[] token = Encoding.ASCII.GetBytes(EncryptedStart + Convert.ToBase64String(cipher) + EncryptedEnd);
            return Splice(buffer, bufferManager, messageOffset, start, end, token);
        }

        public static ArraySegment<byte> DecryptBuffer(ArraySegment<byte> buffer, BufferManager bufferManager)
        {
            byte[] startBytes = Encoding.ASCII.GetBytes(EncryptedStart);
            int start = IndexOf(buffer.Array, startBytes, buffer.Offset, buffer.Offset + buffer.Count);
            int end = start < 0 ? -1 : IndexOf(buffer.Array, Encoding.ASCII.GetBytes(EncryptedEnd), start, buffer.Offset + buffer.Count);
            if (end < 0)
            {
                throw new CryptographicException("The message carries no encrypted content.");
            }
            int dataStart = start + startBytes.Length;
            byte[] cipher = Convert.FromBase64String(Encoding.ASCII.GetString(buffer.Array, dataStart, end - dataStart));
            byte[] plain;
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(cipher, iv, iv.Length);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    plain = decryptor.TransformFinalBlock(cipher, iv.Length, cipher.Length - iv.Length);
                }
            }
            return Splice(buffer, bufferManager, buffer.Offset, start, end + EncryptedEnd.Length, plain);
        }

        /// <summary>
        /// Finds the bytes between the start tag and the end tag of the element. A name with a
        /// prefix ("s:Envelope") must match exactly; a bare name ("Body") matches under any prefix.
        /// </summary>
        private static bool FindContent(ArraySegment<byte> buffer, string elementName, out int start, out int end)
        {
            start = end = -1;
            if (string.IsNullOrEmpty(elementName))
            {
                return false;
            }
            string text = Encoding.UTF8.GetString(buffer.Array, buffer.Offset, buffer.Count);
            string qname = null;
            int tag = -1;
            for (int i = text.IndexOf('<'); i >= 0; i = text.IndexOf('<', i + 1))
            {
                int nameEnd = i + 1;
                while (nameEnd < text.Length && !char.IsWhiteSpace(text[nameEnd]) && text[nameEnd] != '>' && text[nameEnd] != '/')
                {
                    nameEnd++;
                }
                string name = text.Substring(i + 1, nameEnd - i - 1);
                if (name == elementName || (elementName.IndexOf(':') < 0 && name.EndsWith(":" + elementName)))
                {
                    qname = name;
                    tag = i;
                    break;
                }
            }
            if (qname == null)
            {
                return false;
            }
            int contentStart = text.IndexOf('>', tag) + 1;
            int contentEnd = text.LastIndexOf("</" + qname + ">", StringComparison.Ordinal);
            if (contentStart <= 0 || text[contentStart - 2] == '/' || contentEnd < contentStart)
            {
                return false;
            }
            start = buffer.Offset + Encoding.UTF8.GetByteCount(text.Substring(0, contentStart));
            end = buffer.Offset + Encoding.UTF8.GetByteCount(text.Substring(0, contentEnd));
            return true;
        }

        /// <summary>
        /// Copies the segment into a buffer from bufferManager with [start, end) replaced by
        /// replacement, the content beginning at messageOffset; the input buffer goes back.
        /// </summary>
        private static ArraySegment<byte> Splice(ArraySegment<byte> buffer, BufferManager bufferManager, int messageOffset,
            int start, int end, byte[] replacement)
        {
            int head = start - buffer.Offset;
            int tail = buffer.Offset + buffer.Count - end;
            int count = head + replacement.Length + tail;
            byte[] result = bufferManager.TakeBuffer(messageOffset + count);
            Array.Copy(buffer.Array, buffer.Offset, result, messageOffset, head);
            Array.Copy(replacement, 0, result, messageOffset + head, replacement.Length);
            Array.Copy(buffer.Array, end, result, messageOffset + head + replacement.Length, tail);
            bufferManager.ReturnBuffer(buffer.Array);
            return new ArraySegment<byte>(result, messageOffset, count);
        }

        private static int IndexOf(byte[] array, byte[] pattern, int from, int to)
        {
            for (int i = from; i <= to - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && array[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
