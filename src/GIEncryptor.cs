using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Turns a string into an opaque one; ServiceGameSparks uses it only to make request and auction
/// ids. Written one-way (a SHA-256 hex digest): nothing decodes it.
/// </summary>
public static class GIEncryptor
{
    public static string Encrypt(string data)
    {
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(data)));
    }
}
