/*
 * Encrypts a string to Base64 text and decrypts it back with Rijndael, using a key and IV both
 * derived from a key phrase. Setting KeyPhrase runs createKey, which fills the key and IV fields
 * that Encrypt and Decrypt read, so the phrase must be set before either call; until then both
 * return null. Both methods pass text through stripNulls, and both return null for empty input or
 * any failure rather than throwing.
 */
using System;
using System.Text;
using System.IO;
using System.Security;
using System.Security.Cryptography;

namespace ElraVan
{
    public class Crypto
    {
        #region variables
        private string m_KeyPhrase;
        /// <summary>
        /// Together with m_Key, this holds bytes of one SHA-384 hash of the key phrase, and both
        /// change whenever KeyPhrase is set.
        /// </summary>
        private byte[] m_IV;
        private byte[] m_Key;     
        #endregion variables

        #region get/set
        public string KeyPhrase
        {
            set
            {
                m_KeyPhrase = value;
                createKey();
            }
        }           
        #endregion get/set

         #region conctructors
        //constructors
        public Crypto()
        {}          
        #endregion constructors

         #region public functions
            /// <summary>
            /// With RijndaelManaged defaults (128-bit block, CBC, PKCS7 padding) the output is
            /// padded to whole blocks; for example "abc" is 3 UTF-8 bytes, encrypts to one 16-byte
            /// block and comes back as a 24-character Base64 string.
            /// </summary>
            public string Encrypt(string EncryptThis)
            {
                    CryptoStream crystream = null;
                    RijndaelManaged rm = null;
                    ICryptoTransform transform = null;
                    MemoryStream mem = null;

                    if (EncryptThis == null || EncryptThis.Length == 0) return null;
                    if (m_KeyPhrase == null || m_KeyPhrase.Length == 0) return null;

                    try
                    {                       
                        mem = new MemoryStream();
                        rm = new RijndaelManaged();
                        rm.Key = m_Key;
                        rm.IV = m_IV;
                        transform = rm.CreateEncryptor();
                        crystream = new CryptoStream(mem, transform, CryptoStreamMode.Write);

                        byte[] tmp = UTF8Encoding.UTF8.GetBytes(this.stripNulls(EncryptThis));
                        crystream.Write(tmp, 0, tmp.Length);
                        // Writes the padded last block; without it the final partial block would
                        // never reach the memory stream.
                        crystream.FlushFinalBlock();
                        return Convert.ToBase64String(mem.ToArray());                        
                    }
                    catch
                    {
                        return null;
                    }
                    finally
                    {
                        if (mem != null) mem.Close(); mem = null; 
                        if (transform != null) transform.Dispose(); transform = null; 
                        if (rm != null) rm.Clear(); rm = null; 
                        if (crystream != null) { crystream.Clear(); crystream.Close(); } crystream = null;
                    }


            }//end function Encrypt
            
            public string Decrypt(string DecryptThis)
            {
                CryptoStream crystream = null;
                RijndaelManaged rm = null;
                ICryptoTransform transform = null;
                MemoryStream mem = null;

                if (DecryptThis == null || DecryptThis.Length == 0) return null;
                if (m_KeyPhrase == null || m_KeyPhrase.Length == 0) return null;

                try
                {
                    rm = new RijndaelManaged();
                    rm.Key = m_Key;
                    rm.IV = m_IV;
                    transform = rm.CreateDecryptor();

                    // Text that is not valid Base64 throws here and, through the catch, yields
                    // null.
                    byte[] tmp = Convert.FromBase64String(DecryptThis);

                    mem = new MemoryStream(tmp);
                    crystream = new CryptoStream(mem, transform, CryptoStreamMode.Read);

                    // Plaintext is never longer than the ciphertext, so a buffer of the
                    // ciphertext's length holds it, and bytes past the plaintext stay zero. In the
                    // "abc" example 3 of the 16 bytes are filled and the other 13 decode to NUL
                    // characters.
                    byte[] tmp1 = new byte[tmp.Length];
                    int read, total = 0;
                    while ((read = crystream.Read(tmp1, total, tmp1.Length - total)) > 0) total += read;

                    // stripNulls removes those trailing NULs, along with any NUL inside the text.
                    return this.stripNulls(UTF8Encoding.UTF8.GetString(tmp1));

                }
                catch
                {
                    return null;
                }
                finally
                {
                    if (mem != null) mem.Close(); mem = null;
                    if (transform != null) transform.Dispose(); transform = null;
                    if (rm != null) rm.Clear(); rm = null;
                    if (crystream != null) { crystream.Clear(); crystream.Close(); } crystream = null;
                }


            }//end function Decrypt
      #endregion

         #region private functions
        /// <summary>
        /// SHA-384 yields 48 bytes: bytes 0 to 23 become the 192-bit key and bytes 24 to 39 the IV,
        /// leaving the last 8 unused, so the same phrase always gives the same key and IV. The
        /// phrase is read as ASCII, so characters outside ASCII become '?' before hashing.
        /// </summary>
        private void createKey()
        {
            
            //Allcoate 24 bytes for key and 16 bytes for IV
            m_Key = new byte[24];
            m_IV = new byte[16];

            //convert the keyphrase into an array of bytes
            byte[] pass = ASCIIEncoding.ASCII.GetBytes(m_KeyPhrase);

            //use the SHA-384 hash (same as SHA-512 hash except truncated to 384 bits)
            //to make a "fingerpint" of the keyphrase entered by user
            SHA384Managed fingerprinter = new SHA384Managed();
            fingerprinter.ComputeHash(pass);
            byte[] result = fingerprinter.Hash;

            //use first 24 bytes from the fingerprint as the encryption key
            for (int cnt1 = 0; cnt1 < 24; cnt1++) m_Key[cnt1] = result[cnt1];
            //use the next 16 bytes from the fingerprint as the initialization vector
            for (int cnt2 = 24; cnt2 < 40; cnt2++) m_IV[cnt2-24] = result[cnt2];
        
        }

        /// <summary>
        /// Returns the input with every NUL character removed; Encrypt calls it too, so NULs in the
        /// plaintext do not survive a round trip.
        /// </summary>
        private string stripNulls(string input)
        {
            string tmp = "";
            for (int i = 0; i < input.Length; i++)
            {
                if (((Char)input[i]).ToString() != null){tmp += input[i];}
            }
            tmp = tmp.Replace("\0", "");
            return tmp;
        }


        #endregion private functions
    }//end public class Crypto
}//end namespace ElraVan
