using System.Collections.Generic;
using System.Security.Cryptography;

namespace PMSExtensions.Crypto.AesCryptography;

internal static class AesHelper
{
    /// <summary>
    /// 验证Key是否符合AES标准，长度必须为128/192/256，否则有可能抛出异常
    /// </summary>
    /// <param name="key">密钥</param>
    /// <returns>符合AES标准，则返回<see langword="true"/>，否则返回<see langword="false"/>，</returns>
    private static bool ValidKey(ICollection<byte> key)
        => key.Count == 16 || key.Count == 24 || key.Count == 32;

    /// <summary>
    /// 验证IV是否符合当前密钥模式
    /// <para>对于ECB模式，只会返回<see langword="true"/></para>
    /// </summary>
    /// <param name="mode">加密模式</param>
    /// <param name="iv">IV</param>
    /// <returns>符合当前加密模式，则返回<see langword="true"/>，否则返回<see langword="false"/></returns>
    private static bool ValidIv(CipherMode mode, ICollection<byte> iv)
        => mode == CipherMode.ECB || (iv != null && iv.Count == 16);

    /// <summary>
    /// 创建、修改、导出<see cref="Aes"/>对象
    /// </summary>
    /// <param name="key">密钥</param>
    /// <param name="iv">初始化向量，对于<see cref="CipherMode.ECB"/>模式，会直接忽略此参数</param>
    /// <param name="mode">加密模式</param>
    /// <param name="padding">填充模式</param>
    /// <returns>如果创建并修改成功，则返回<see cref="Aes"/>对象引用，否则返回<see langword="null"/></returns>
    private static Aes? CreateAes(byte[] key, byte[] iv, CipherMode mode = CipherMode.CBC, PaddingMode padding = PaddingMode.PKCS7)
    {
        // 检验密钥和IV的有效性
        if (!ValidKey(key)) return null;
        if (!ValidIv(mode, iv)) return null;

        // 创建AES对象
        Aes? aes = Aes.Create("AES");
        if (aes == null) return null;

        // 修改密钥长度等参数，ECB模式不接受IV，如果提供也会忽略，减少攻击面
        aes.Mode = mode;
        aes.Padding = padding;
        aes.Key = key;
        if (mode != CipherMode.ECB) aes.IV = iv;

        return aes;
    }

    /// <summary>
    /// AES加密，包含加密模式、填充模式及初始化向量
    /// </summary>
    /// <param name="key">加密密钥</param>
    /// <param name="planBytes">要加密的内容</param>
    /// <param name="mode">加密模式</param>
    /// <param name="padding">填充模式</param>
    /// <param name="iv">初始化向量，ECB模式会忽略此参数</param>
    /// <returns>返回加密后的字节数组，如果密钥或IV无效则返回空数组</returns>
    public static byte[] AesEncrypt(byte[] key, byte[] planBytes,
        CipherMode mode = CipherMode.CBC,
        PaddingMode padding = PaddingMode.PKCS7,
        byte[] iv = null!)
    {
        // 获取加密算法对象
        using Aes? aes = CreateAes(key, iv, mode, padding);
        if (aes == null) return new byte[0];

        // 获取加密转换对象
        using ICryptoTransform transform = aes.CreateEncryptor();

        return transform.TransformFinalBlock(planBytes, 0, planBytes.Length);
    }

    /// <summary>
    /// AES解密，包含加密模式、填充模式及初始化向量
    /// </summary>
    /// <param name="key">加密密钥</param>
    /// <param name="cipherBytes">加密内容</param>
    /// <param name="mode">加密模式</param>
    /// <param name="padding">填充模式</param>
    /// <param name="iv">初始化向量，ECB模式会忽略此参数</param>
    /// <returns>返回解密后的字节数组，如果密钥或IV无效则返回空数组</returns>
    public static byte[] AesDecrypt(byte[] key, byte[] cipherBytes,
        CipherMode mode = CipherMode.CBC,
        PaddingMode padding = PaddingMode.PKCS7,
        byte[] iv = null!)
    {
        // 获取加密算法对象
        using Aes? aes = CreateAes(key, iv, mode, padding);
        if (aes == null) return new byte[0];

        // 获取加密转换对象
        using ICryptoTransform transform = aes.CreateDecryptor();

        return transform.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
    }

}
