/*
 * Encrypts and decrypts strings with DES, taking the key from the first 8 characters of a
 * caller-supplied string and the IV from the shared static Keys array. Encryption returns Base64
 * text, and decryption expects that same Base64 form, so the two methods round-trip only with the
 * same key. Both methods swallow every exception and return their input unchanged.
 */
using System;
using UnityEngine;
using System.Security.Cryptography;
using System.IO;
using System.Text;

public class Code {
    //使用默认密钥字符串
    private static byte[] Keys = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };//可自定义更改

    /// <summary>
    /// Returns Base64 ciphertext; the caller cannot tell success from failure except by comparing
    /// the result with the input.
    /// </summary>
    public static string EncryptDES(string encryptString, string encryptKey) {
        try {
            //把字符串放到byte数组中
            byte[] rgbKey = Encoding.UTF8.GetBytes(encryptKey.Substring(0, 8));
            // The same fixed IV is used for every call, so DecryptDES needs nothing beyond the key
            // string.
            byte[] rgbIV = Keys;
            byte[] inputByteArray = Encoding.UTF8.GetBytes(encryptString);

            //建立加密对象的密钥和偏移量  
            DESCryptoServiceProvider DCSP = new DESCryptoServiceProvider();
            MemoryStream mStream = new MemoryStream();
            CryptoStream cStream = new CryptoStream(mStream, DCSP.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
            cStream.Write(inputByteArray, 0, inputByteArray.Length);
            // Writes the padded final block; without it the last partial block would be missing
            // from mStream.
            cStream.FlushFinalBlock();
            return Convert.ToBase64String(mStream.ToArray());
        } catch {
            return encryptString;
        }
    }

    public static string DecryptDES(string decryptString, string decryptKey) {
        try {
            // Keys shorter than 8 characters make Substring throw, so the catch returns the input
            // unchanged.
            byte[] rgbKey = Encoding.UTF8.GetBytes(decryptKey.Substring(0, 8));
            byte[] rgbIV = Keys;
            // Input that is not valid Base64 throws here and falls through to the catch.
            byte[] inputByteArray = Convert.FromBase64String(decryptString);
            DESCryptoServiceProvider DCSP = new DESCryptoServiceProvider();
            MemoryStream mStream = new MemoryStream();
            CryptoStream cStream = new CryptoStream(mStream, DCSP.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
            cStream.Write(inputByteArray, 0, inputByteArray.Length);
            cStream.FlushFinalBlock();
            return Encoding.UTF8.GetString(mStream.ToArray());
        } catch {
            return decryptString;
        }
    }
}
