using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;

namespace vBot.Update.Core.Services;

/// <summary>
/// net48 has no ECDsa.ImportFromPem and mono has no working ECDsa.Create(): this ECDsa reads a PEM
/// key (public, PKCS#8 or SEC1 private) and signs and verifies P-256 hashes with BouncyCastle, in
/// the fixed-length IEEE P1363 format that SignData/VerifyData use.
/// </summary>
internal sealed class PemECDsa : ECDsa
{
    private AsymmetricKeyParameter? _key;

    public void ImportFromPem(string pem)
    {
        var obj = new PemReader(new StringReader(pem)).ReadObject();
        _key = obj is AsymmetricCipherKeyPair pair ? pair.Private : (AsymmetricKeyParameter)obj;
    }

    protected override byte[] HashData(byte[] data, int offset, int count, HashAlgorithmName hashAlgorithm)
    {
        using var sha256 = SHA256.Create();
        return sha256.ComputeHash(data, offset, count);
    }

    public override byte[] SignHash(byte[] hash)
    {
        var signer = new ECDsaSigner(new HMacDsaKCalculator(new Sha256Digest()));
        signer.Init(true, _key);
        var rs = signer.GenerateSignature(hash);
        var signature = new byte[64];
        rs[0].ToByteArrayUnsigned().CopyTo(signature, 32 - rs[0].ToByteArrayUnsigned().Length);
        rs[1].ToByteArrayUnsigned().CopyTo(signature, 64 - rs[1].ToByteArrayUnsigned().Length);
        return signature;
    }

    public override bool VerifyHash(byte[] hash, byte[] signature)
    {
        if (signature.Length != 64) return false;
        var signer = new ECDsaSigner();
        signer.Init(false, _key);
        return signer.VerifySignature(hash, new BigInteger(1, signature, 0, 32), new BigInteger(1, signature, 32, 32));
    }
}
