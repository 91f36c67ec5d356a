using System;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;

/// <summary>
/// RSA signatures that a Java server can check with Signature.getInstance("SHA256withRSA").
/// </summary>
public static class RSAUtils
{
    /// <summary>
    /// Signs the UTF-8 bytes of content with a base64 PKCS#8 private key and returns the base64
    /// signature; an unusable key logs the error and gives an empty string.
    /// </summary>
    public static string RSASignJavaBouncyCastle(string content, string privateKey)
    {
        try
        {
            AsymmetricKeyParameter key = PrivateKeyFactory.CreateKey(Convert.FromBase64String(privateKey));
            ISigner signer = SignerUtilities.GetSigner("SHA256withRSA");
            signer.Init(true, key);
            byte[] data = Encoding.UTF8.GetBytes(content);
            signer.BlockUpdate(data, 0, data.Length);
            return Convert.ToBase64String(signer.GenerateSignature());
        }
        catch (Exception e)
        {
            LogUtils.LogError("RSA sign failed: " + e.Message);
            return string.Empty;
        }
    }
}
