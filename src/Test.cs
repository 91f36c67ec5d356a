/*
 * On start, signs a fixed query string with the static key string through RSAUtils and writes the
 * signature to the error log.
 */
using System.Security.Cryptography;
using UnityEngine;
public class Test : MonoBehaviour
{
    void Start()
    {
        Debug.LogError(RSAUtils.RSASignJavaBouncyCastle("imei=87b0eae19d4947c643cfb9ed8a6a1438afcab9ce88D7F64151D5&timestamp=1577171515788", pk));
    }
    string privateKey = "YOUR_RSA_PUBLIC_KEY";
    public static string pk = "YOUR_RSA_PRIVATE_KEY";
}
