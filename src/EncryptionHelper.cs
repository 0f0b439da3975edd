using System;
using System.Text;

/// <summary>
/// Reversible encoding for settings strings marked EncodedString, so they are not stored as
/// plain text in Settings.ini. Each UTF-8 byte is XORed with a repeating key and the result is
/// written as Base64; Decrypt undoes both steps.
/// </summary>
public static class EncryptionHelper
{
    private static readonly byte[] Key = Encoding.UTF8.GetBytes("SettingsIniKey");

    public static string Encrypt(string plainText)
    {
        if (plainText == null)
        {
            plainText = "";
        }
        byte[] bytes = Encoding.UTF8.GetBytes(plainText);
        Xor(bytes);
        return Convert.ToBase64String(bytes);
    }

    /// <summary>
    /// Throws FormatException for text that Encrypt did not produce.
    /// </summary>
    public static string Decrypt(string encryptedText)
    {
        byte[] bytes = Convert.FromBase64String(encryptedText ?? "");
        Xor(bytes);
        return Encoding.UTF8.GetString(bytes);
    }

    private static void Xor(byte[] bytes)
    {
        for (int i = 0; i < bytes.Length; i++)
        {
            bytes[i] ^= Key[i % Key.Length];
        }
    }
}
