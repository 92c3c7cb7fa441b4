/*
 * Wraps .NET cryptography in static helpers that work on strings. MD5 gives hex digests,
 * PassWordProvider makes random passwords, DES and AES take string keys and give Base64
 * ciphertext, and RSA works with Base64 CSP key blobs. The MD5 helper is used by the others: DES
 * hashes its key string with MD5.Encrypt to get its 8-byte key, and PassWordProvider can hash its
 * result with it. RSA cuts data into key-sized blocks so that inputs longer than one RSA block can
 * be processed. Each helper creates its own provider on every call, except PassWordProvider, which
 * keeps one random generator in a static field.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace BELDARIO.Exam.BLL.Security
{
    /// <summary>
    /// 描述：MD5加密类
    /// </summary>
    public static class MD5
    {
        /// <summary>
        /// 字符串的MD5算法加密
        /// </summary>
        /// <param name="plainText"></param>
        /// <returns></returns>
        public static string Encrypt(string plainText)
        {
            // Text becomes bytes through Encoding.Default, the system default encoding, so the
            // same string can hash differently where that encoding differs. BitConverter gives
            // "0A-1B-..." and removing the dashes leaves 32 lowercase hex digits.
            return BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.Default.GetBytes(plainText))).Replace("-", "").ToLower();
        }
        /// <summary>
        /// 字节数组的MD5算法加密
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string Encrypt(byte[] data)
        {
            // Gives the same 32-character lowercase hex form as the string overload, hashed over
            // the bytes exactly as given.
            return BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(data)).Replace("-", "").ToLower();
        }
        /// <summary>
        /// 文件流的MD5算法加密
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string EncryptFile(string fileName)
        {
            string md5=string.Empty;
            // FileShare.ReadWrite lets the file be opened even while another process has it open
            // for writing; the using block closes the stream before the digest is returned.
            using (FileStream ms = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                md5= BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(ms)).Replace("-", "").ToLower();   
            }
            return md5;
        }
        /// <summary>
        /// 通过流获取MD5算法加密
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string Encrypt(Stream data)
        {
            // ComputeHash reads from the stream's current position to its end, and the stream is
            // left open for the caller.
            return BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(data)).Replace("-", "").ToLower();
        }
        
    }

    /// <summary>
    /// 随机密码生成类
    /// </summary>
    public static class PassWordProvider
    {
        /// <summary>
        /// A single generator is shared by every NextIndex call instead of creating one per
        /// character.
        /// </summary>
        private static RNGCryptoServiceProvider random = new RNGCryptoServiceProvider();

        private static int NextIndex(int maxValue)
        {
            byte[] bytes = new byte[4];
            random.GetBytes(bytes);
            // Turns 4 random bytes into an unsigned 32-bit value and takes it modulo maxValue,
            // giving an index from 0 to maxValue - 1. maxValue must be positive, because 0 makes
            // the modulo divide by zero.
            return (int)(BitConverter.ToUInt32(bytes, 0) % (uint)maxValue);
        }

        /// <summary>
        /// 获取随机密码
        /// </summary>
        /// <param name="length">返回密码字符串长度</param>
        /// <param name="ignorCase">是否忽略大小写，忽略时只使用大写字母和数字</param>
        /// <param name="encyptByMd5">是否进行MD5进行加密</param>
        /// <returns>返回随机密码</returns>
        public static string GetRandomPassWord(int length, bool ignorCase, bool encyptByMd5 = false)
        {
            StringBuilder pswStr = new StringBuilder();
            //当忽略大小写时为马上用户可用，需要移除容易引起分不清大小写的字符"lL0ioOI1oO"
            string basePasswordStr = null;
            if (ignorCase)
            {
                // Holds 31 characters: 23 capitals, leaving out I, O and X, plus the digits 2 to
                // 9.
                basePasswordStr = "ABCDEFGHJKLMNPQRSTUVWYZ23456789";
            }
            else
            {
                // Holds 54 characters: the same 23 capitals, 23 lowercase letters and the digits 2
                // to 9.
                basePasswordStr = "ABCDEFGHJKLMNPQRSTUVWYZabcdefghijkmnpqrstuvwyz23456789";
            }
            int basePswLength = basePasswordStr.Length;
            // The post-decrement runs the body exactly length times; for example length 3 tests 3,
            // 2 and 1 as true, then 0 as false. A length of 0 or less gives an empty string.
            while (length-- > 0)
            {
                pswStr.Append(basePasswordStr[NextIndex(basePswLength)]);
            }
            string generatePsw = pswStr.ToString();
            // With hashing requested the result is always 32 hex digits whatever length was asked
            // for, and the plain password itself is not returned.
            if (encyptByMd5 == true)
            {
                generatePsw = MD5.Encrypt(pswStr.ToString());
            }
            return generatePsw;
        }
    }

    /// <summary>
    /// 描述：DES加密(使用时可以使用PassWordProvider获取密钥)
    /// </summary>
    public static class DES
    {
        /// <summary>
        /// Used whenever the caller passes no IV or an empty one, so text encrypted without an IV
        /// decrypts only when Decrypt is also given none or these same bytes.
        /// </summary>
        private static byte[] defaultDESIV = new byte[8] { 0x7A, 0x67, 0x6B, 0x65, 0x40, 0x73, 0x69, 0x9E };//偏移量数组

        /// <summary>
        /// Returns 8 random bytes, the DES block size. Nothing stores the IV with the ciphertext,
        /// so the caller must keep it and pass it to Decrypt.
        /// </summary>
        public static byte[] GetRandomIV()
        {
            RNGCryptoServiceProvider r = new RNGCryptoServiceProvider();
            byte[] iv = new byte[8];
            r.GetBytes(iv);
            return iv;
        }
        /// <summary>
        /// DES加密
        /// </summary>
        /// <param name="plainText">待加密的明文</param>
        /// <param name="DESKey">DES加密密钥</param>
        /// <param name="DESIV">偏移量：使用数组中的第一个偏移量，多余的直接舍弃</param>
        /// <returns>返回加密结果</returns>
        public static string Encrypt(string plainText, string DESKey, params byte[] DESIV)
        {
            // Plain text is UTF-8 encoded and the result is Base64, so Decrypt(string, ...) must
            // get this Base64 text with the same key and IV.
            byte[] encryptResult = Encrypt(System.Text.Encoding.UTF8.GetBytes(plainText), DESKey, DESIV);
            return Convert.ToBase64String(encryptResult);
        }
        /// <summary>
        /// DES加密
        /// </summary>
        /// <param name="plainData">需要DES加密的数据</param>
        /// <param name="DESKey">DES加密密钥</param>
        /// <param name="DESIV">偏移量：使用数组中的第一个偏移量，多余的直接舍弃</param>
        /// <returns>返回DES加密结果</returns>
        public static byte[] Encrypt(byte[] plainData, string DESKey, params byte[] DESIV)
        {
            // Takes the first 8 of the 32 hex digits of MD5.Encrypt(DESKey) as ASCII bytes,
            // turning a key string of any length into the 8-byte key DES requires.
            byte[] bDesKey = System.Text.Encoding.ASCII.GetBytes(MD5.Encrypt(DESKey).Substring(0, 8));//取MD5密钥加密加密后的前8个字符
            if (DESIV == null || DESIV.Length == 0)
            {
                DESIV = defaultDESIV;
            }
            // DESCryptoServiceProvider defaults to CBC mode with PKCS7 padding, so the output is
            // the input length rounded up to the next multiple of 8. For example 5 bytes give 8,
            // and 8 bytes give 16.
            DESCryptoServiceProvider dcsp = new DESCryptoServiceProvider();
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, dcsp.CreateEncryptor(bDesKey, DESIV), CryptoStreamMode.Write);
            cs.Write(plainData, 0, plainData.Length);
            // FlushFinalBlock writes the padded last block; reading ms before it would miss that
            // block.
            cs.FlushFinalBlock();
            byte[] result = ms.ToArray();
            ms.Close();
            cs.Close();
            return result;
        }
        /// <summary>
        /// DES解密
        /// </summary>
        /// <param name="cipherText">密文</param>
        /// <param name="DESKey">DES加密密钥</param>
        /// <param name="DESIV">偏移量：使用数组中的第一个偏移量，多余的直接舍弃</param>
        /// <returns>返回DES解密结果</returns>
        public static string Decrypt(string cipherText, string DESKey, params byte[] DESIV)
        {
            byte[] bDesKey = System.Text.Encoding.ASCII.GetBytes(MD5.Encrypt(DESKey).Substring(0, 8));//取MD5密钥加密加密后的前8个字符
            byte[] toDecrypt = Convert.FromBase64String(cipherText);
            // Decodes the Base64 and passes the original DESKey to the byte overload, which
            // derives the key bytes itself. Trailing '\0' characters are trimmed from the UTF-8
            // result.
            return System.Text.Encoding.UTF8.GetString(Decrypt(toDecrypt, DESKey, DESIV)).TrimEnd(new char[] { '\0' });
        }

        /// <summary>
        /// DES解密
        /// </summary>
        /// <param name="cipherData">需要DES解密的数据</param>
        /// <param name="DESKey">DES解密密钥</param>
        /// <param name="DESIV">偏移量</param>
        /// <returns>返回DES解密结果</returns>
        public static byte[] Decrypt(byte[] cipherData, string DESKey, params byte[] DESIV)
        {
            byte[] bDesKey = System.Text.Encoding.ASCII.GetBytes(MD5.Encrypt(DESKey).Substring(0, 8));//取MD5密钥加密加密后的前8个字符
            if (DESIV == null || DESIV.Length == 0)
            {
                DESIV = defaultDESIV;
            }
            DESCryptoServiceProvider dcsp = new DESCryptoServiceProvider();
            MemoryStream ms = new MemoryStream(cipherData);
            CryptoStream cs = new CryptoStream(ms, dcsp.CreateDecryptor(bDesKey, DESIV), CryptoStreamMode.Read);
            // Plain text with its padding removed is never longer than the ciphertext, so a buffer
            // of cipherData.Length is always large enough.
            byte[] result = new byte[cipherData.Length];
            int total = 0, read;
            // CryptoStream may return fewer bytes than asked for, so reading continues until it
            // reports 0.
            while ((read = cs.Read(result, total, result.Length - total)) > 0)
            {
                total += read;
            }
            // Cuts the buffer to the bytes actually produced; for example 16 bytes of ciphertext
            // from an 11-byte plaintext leave total = 11.
            Array.Resize(ref result, total);
            ms.Close();
            cs.Close();
            return result;
        }
    }
    /// <summary>
    /// 提供RSA非对称加密方式以实现交互
    /// </summary>
    public static class RSA
    {
        /// <summary>
        /// 生成公钥及私钥，直接返回公钥和私钥字符串，不进行文件的生成
        /// </summary>
        /// <param name="priKey">私钥字符串</param>
        /// <param name="pubKey">公钥字符串</param>
        public static void GenerateKey(out string priKey, out string pubKey)
        {
            priKey = null;
            pubKey = null;
            RSACryptoServiceProvider provider = new RSACryptoServiceProvider();
            // Both keys are exported as Base64 CSP blobs, not XML or PEM. The private blob also
            // carries the public values, so priKey alone is enough for RSADecrypt, while
            // RSAEncrypt takes pubKey.
            pubKey = Convert.ToBase64String(provider.ExportCspBlob(false));
            priKey = Convert.ToBase64String(provider.ExportCspBlob(true));
            provider.Clear();
        }

        /// <summary>
        /// RSA解密
        /// </summary>
        /// <param name="encryptedText">待解密的字符串</param>
        /// <param name="prikey">解密的私钥</param>
        /// <returns></returns>
        public static string RSADecrypt(string encryptedText, string prikey)
        {
            byte[] resultData = null;
            // Expects Base64 made by RSAEncrypt(string, ...) and reads the decrypted bytes back as
            // UTF-8.
            resultData = RSADecrypt(Convert.FromBase64String(encryptedText), prikey);
            return System.Text.Encoding.UTF8.GetString(resultData);
        }
        /// <summary>
        /// RSA解密
        /// </summary>
        /// <param name="encryptedData">待解密的数据</param>
        /// <param name="priKey">解密的私钥</param>
        /// <returns></returns>
        public static byte[] RSADecrypt(byte[] encryptedData, string priKey)
        {
            RSACryptoServiceProvider provider = new RSACryptoServiceProvider();
            byte[] buf = Convert.FromBase64String(priKey);
            provider.ImportCspBlob(buf);
            // Each block written by RSAEncrypt is exactly KeySize / 8 bytes, so the input is read
            // back in blocks of that size and each is decrypted on its own. For example a 1024-bit
            // key gives 128-byte blocks, and 384 input bytes make three blocks.
            int lKeySize = provider.KeySize / 8;
            byte[] buffer = new byte[lKeySize];
            MemoryStream msInput = new MemoryStream(encryptedData);
            MemoryStream msOutput = new MemoryStream();

            int dataLength = msInput.Read(buffer, 0, lKeySize);
            while (dataLength > 0)
            {
                byte[] buffInput = new byte[dataLength];
                Array.Copy(buffer, 0, buffInput, 0, dataLength);
                // false selects PKCS#1 v1.5 padding, the same as RSAEncrypt uses, and the two must
                // match.
                byte[] decryptedBytes = provider.Decrypt(buffInput, false);
                msOutput.Write(decryptedBytes, 0, decryptedBytes.Length);
                dataLength = msInput.Read(buffer, 0, lKeySize);
            }

            msInput.Close();
            byte[] decryptedData = msOutput.ToArray();
            msOutput.Close();
            provider.Clear();
            return decryptedData;
        }

        /// <summary>
        /// RSA加密
        /// </summary>
        /// <param name="textToEncrypt">待加密的字符串</param>
        /// <param name="pubKey">加密使用的公钥</param>
        /// <returns></returns>
        public static string RSAEncrypt(string textToEncrypt, string pubKey)
        {
            return Convert.ToBase64String(RSAEncrypt(System.Text.Encoding.UTF8.GetBytes(textToEncrypt), pubKey));
        }
        /// <summary>
        /// RSA加密
        /// </summary>
        /// <param name="dataToEncrypt">待加密的数据</param>
        /// <param name="pubKey">加密使用的公钥</param>
        /// <returns></returns>
        public static byte[] RSAEncrypt(byte[] dataToEncrypt, string pubKey)
        {
            RSACryptoServiceProvider provider = new RSACryptoServiceProvider();
            byte[] buf = Convert.FromBase64String(pubKey);
            provider.ImportCspBlob(buf);
            // PKCS#1 v1.5 padding (the false passed to Encrypt below) takes 11 bytes of each
            // block, so a chunk holds at most KeySize / 8 - 11 bytes. With a 1024-bit key that is
            // 117, so a 250-byte input becomes chunks of 117, 117 and 16 bytes, and the output is
            // 3 × 128 = 384 bytes.
            int bufferSize = (provider.KeySize / 8) - 11;
            byte[] buffer = new byte[bufferSize];
            MemoryStream msInput = new MemoryStream(dataToEncrypt);
            MemoryStream msOutput = new MemoryStream();

            // Empty input never enters the loop and yields an empty array.
            int dataLength = msInput.Read(buffer, 0, bufferSize);
            while (dataLength > 0)
            {
                byte[] buffInput = new byte[dataLength];
                Array.Copy(buffer, 0, buffInput, 0, dataLength);
                byte[] encryptedBytes = provider.Encrypt(buffInput, false);
                msOutput.Write(encryptedBytes, 0, encryptedBytes.Length);
                dataLength = msInput.Read(buffer, 0, bufferSize);
            }
            msInput.Close();
            byte[] encryptedData = msOutput.ToArray();
            msOutput.Close();
            provider.Clear();
            return encryptedData;
        }
    }

    /// <summary>
    /// AES加密算法类
    /// </summary>
    public static class AES
    {
        /// <summary>
        /// AES加密方法
        /// </summary>
        /// <param name="toEncrypt">要加密的字符串</param>
        /// <returns>加密后的字符串</returns>
        public static string Encrypt(string toEncrypt, string key, string iv)
        {
            // Key and IV are the UTF-8 bytes of the given strings. The key must encode to 16, 24
            // or 32 bytes and the IV to 16 bytes (the default 128-bit block), or the property
            // setters below throw.
            byte[] keyArray = Encoding.UTF8.GetBytes(key);//密钥数组
            byte[] ivArray = Encoding.UTF8.GetBytes(iv);//偏移量
            byte[] toEncryptArray = Encoding.UTF8.GetBytes(toEncrypt);//字符数组

            RijndaelManaged aes = new RijndaelManaged();
            aes.Key = keyArray;
            aes.IV = ivArray;
            aes.Mode = CipherMode.CBC;
            // Zero padding fills the last block with 0 bytes, so 20 bytes of text encrypt to 32
            // and 16 bytes stay 16. Decrypt must use the same mode, padding, key and IV.
            aes.Padding = PaddingMode.Zeros;
            ICryptoTransform cTransform = aes.CreateEncryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }
        /// <summary>
        /// AES解密方法
        /// </summary>
        /// <param name="toDecrypt">要解密的字符串</param>
        /// <returns>解密后的字符串</returns>
        public static string Decrypt(string toDecrypt, string key, string iv)
        {
            byte[] keyArray = Encoding.UTF8.GetBytes(key);//密钥数组
            byte[] ivArray = Encoding.UTF8.GetBytes(iv);//偏移量
            byte[] toDecryptArray = Convert.FromBase64String(toDecrypt);//字符数组
            RijndaelManaged aes = new RijndaelManaged();
            aes.Key = keyArray;
            aes.IV = ivArray;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.Zeros;

            ICryptoTransform cTransform = aes.CreateDecryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);
            // Zero padding leaves its fill bytes in the decrypted output, so trailing '\0'
            // characters are trimmed; any '\0' at the end of the original text is removed as well.
            return Encoding.UTF8.GetString(resultArray).TrimEnd('\0');
        }
    }
    
}
