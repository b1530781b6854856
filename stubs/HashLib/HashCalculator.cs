// Stand-in for the outside library MELTABEX.HashLib, which no registry serves: the Streebog
// (GOST 34.11-2012) digest is handed on to BouncyCastle.Cryptography.
using System;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;

namespace MELTABEX.HashLib
{
    public enum HashLenght
    {
        bit256 = 256,
        bit512 = 512
    }

    public static class HashCalculator
    {
        /// <summary>
        /// The digest of the text's UTF-8 bytes, as lower-case hex.
        /// </summary>
        public static string CalculateStreebog(string text, HashLenght length)
        {
            IDigest digest = length == HashLenght.bit512 ? new Gost3411_2012_512Digest() : new Gost3411_2012_256Digest();
            byte[] data = Encoding.UTF8.GetBytes(text);
            byte[] hash = new byte[digest.GetDigestSize()];
            digest.BlockUpdate(data, 0, data.Length);
            digest.DoFinal(hash, 0);
            return Convert.ToHexString(hash).ToLowerInvariant();
        }
    }
}
