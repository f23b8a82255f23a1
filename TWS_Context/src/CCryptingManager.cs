/*
 * Encrypts strings to Base64 text and back with AES or DES, using key and IV bytes derived in the
 * constructor from a SHA-1 hash of a user key string. Crypt methods UTF-8 encode the text, run it
 * through a CryptoStream into memory and Base64 the result. Uncrypt methods reverse this and strip
 * NUL characters from the output. Decryption errors are logged and hand back the input unchanged,
 * while encryption errors propagate.
 */
using TWS_Logger;
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace TWS_Context
{
    public class CCryptingManager
    {

        //variables privees
        //--------------------------------------------------------
        private string _userKey = "<USER_KEY_PLACEHOLDER>";
        /// <summary>
        /// DES uses 8-byte keys and IVs; the AES arrays are 32 and 16 bytes, the sizes for AES-256
        /// with its 16-byte block.
        /// </summary>
        private Byte[] _secretKeyDes = new Byte[8];
        private Byte[] _secretIvDes = new Byte[8];
        private Byte[] _secretKeyAes = new Byte[32];
        private Byte[] _secretIvAes = new Byte[16];


        //constructeurs
        //--------------------------------------------------------
        public CCryptingManager()
        {
            this.GenerateKey();
        }

        public CCryptingManager(string userKey)
        {
            // A null argument keeps the default key string, so it behaves like the parameterless
            // constructor.
            if (userKey != null)
            {
                _userKey = userKey;
            }
            this.GenerateKey();
        }


        //fonctions privees
        //--------------------------------------------------------
        private bool GenerateKey()
        {
            try
            {//encodage de la chaine de security
                // SHA-1 gives 20 bytes, of which only bytes 0 to 7 are used below.
                Byte[] bStr = Encoding.UTF8.GetBytes(_userKey);
                SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
                Byte[] passwordHash = sha1.ComputeHash(bStr);

                // Generation de la clé de securité 
                for (int i = 0; i < 8; i++)
                {
                    // The same eight hash bytes fill positions 0 to 7 of both keys.
                    this._secretKeyDes[i] = passwordHash[i];
                    this._secretKeyAes[i] = passwordHash[i];
                }

                // Vecteur d'initialisation (Initialization vector) pour l’algorithme de chiffrement.
                for (int i = 7; i >= 0; i--)
                {
                    // Reversed order: with i running from 7 down to 0, IV byte 0 gets hash byte 7
                    // and IV byte 7 gets hash byte 0, in both IVs.
                    this._secretIvDes[7 - i] = passwordHash[i];
                    this._secretIvAes[7 - i] = passwordHash[i];
                }

                return true;
            }
            catch (Exception e)
            {
                CLogger.Error(e);
                // The constructors do not check this result, so a failure leaves the key arrays as
                // they stood.
                return false;
            }
        }


        //fonctions publiques
        //--------------------------------------------------------
        public string CryptAes(string text)
        {
            //methodes utilisees pour le cryptage en aes
            ICryptoTransform encryptor = new AesManaged().CreateEncryptor(this._secretKeyAes, this._secretIvAes);
            // A null text throws here. The CryptoStream adds PKCS7 padding to full 16-byte blocks,
            // so 5 input bytes give 16 cipher bytes and a 24-character Base64 string.
            byte[] bPlain = Encoding.UTF8.GetBytes(text.ToCharArray());

            //methode utilisee pour l'ecriture du flux vers une chaine de caractère encodée en base64
            string b64string = string.Empty;

            using (MemoryStream msEncrypt = new MemoryStream())
            using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
            {
                csEncrypt.Write(bPlain, 0, bPlain.Length);
                // FlushFinalBlock writes the padded last block before the buffer is read; without
                // it the final block would be missing from ToArray.
                csEncrypt.FlushFinalBlock();
                b64string = Convert.ToBase64String(msEncrypt.ToArray());
                msEncrypt.Close();
                csEncrypt.Close();
            }
            return b64string;
        }

        public string CryptDes(string text)
        {
            //methodes utilisees pour le cryptage en des
            ICryptoTransform encryptor = new DESCryptoServiceProvider().CreateEncryptor(this._secretKeyDes, this._secretIvDes);
            // DES works in 8-byte blocks, so 5 input bytes pad to 8 and encode as 12 Base64
            // characters; a null text throws.
            Byte[] bPlain = System.Text.Encoding.UTF8.GetBytes(text);
            
            //methode utilisee pour l'ecriture du flux vers une chaine de caractère encodée en base64
            string b64string = string.Empty;

            using (MemoryStream msEncrypt = new MemoryStream())
            using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
            {
                csEncrypt.Write(bPlain, 0, bPlain.Length);
                csEncrypt.FlushFinalBlock();
                b64string = Convert.ToBase64String(msEncrypt.ToArray());
                msEncrypt.Close();
                csEncrypt.Close();
            }
            return b64string;
        }

        public string UncryptAes(string text)
        {
            try
            {
                ICryptoTransform decryptor = new AesManaged().CreateDecryptor(this._secretKeyAes, this._secretIvAes);
                // Null or empty input comes back as is, after the decryptor has already been
                // created.
                if (string.IsNullOrEmpty(text)) return text;
                Byte[] bCrypted = Convert.FromBase64String(text);
                // The buffer is sized to the ciphertext, which is at least as long as the
                // plaintext; bytes the read does not fill stay zero.
                Byte[] bText = new Byte[bCrypted.Length];

                using (MemoryStream msDecrypt = new MemoryStream(bCrypted))
                using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                {
                    csDecrypt.Read(bText, 0, bText.Length);
                    msDecrypt.Close();
                    csDecrypt.Close();
                }
                string str = Encoding.UTF8.GetString(bText, 0, bText.Length);

                string text_result = "";
                // Drops every NUL character, which removes the unfilled tail of the buffer along
                // with any NUL that was in the original text.
                foreach (char c in str)
                {
                    if (c != '\0')
                        text_result += c;
                }
                return text_result;
            }
            catch (Exception e)
            {
                CLogger.Error(e);
                // Bad Base64 or a failed decryption is logged, and the input string is returned
                // unchanged.
                return text;
            }
        }

        public string UncryptDes(string text)
        {
            try
            {
                ICryptoTransform decryptor = new DESCryptoServiceProvider().CreateDecryptor(this._secretKeyDes, this._secretIvDes);
                if (string.IsNullOrEmpty(text)) return text;
                Byte[] bCrypted = Convert.FromBase64String(text);
                Byte[] bText = new Byte[bCrypted.Length];

                using (MemoryStream msDecrypt = new MemoryStream(bCrypted))
                using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                {
                    csDecrypt.Read(bText, 0, bText.Length);
                    msDecrypt.Close();
                    csDecrypt.Close();
                }
                string str = Encoding.UTF8.GetString(bText);

                string text_result = "";
                foreach (char c in str)
                {
                    if (c != '\0')
                        text_result += c;
                }
                return text_result;
            }
            catch (Exception e)
            {
                CLogger.Error(e);
                return text;
            }
        }

    }
}
