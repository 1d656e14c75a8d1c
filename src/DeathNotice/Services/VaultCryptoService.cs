using System.Security.Cryptography;
using System.Text.Json;

#pragma warning disable CA1863
namespace DeathNotice.Services;

/// <summary>
/// PBKDF2 key derivation plus AES-256-GCM envelope encryption.
/// A small manual .db edit either fails authentication or yields bytes that do not
/// parse as the expected structure, so tampering is caught on read.
/// </summary>
public sealed class VaultCryptoService
{
    private const int SaltSize = 16;
    public const int KeySize = 32;
    private const int NonceSize = 12; // AES-GCM standard nonce size
    private const int TagSize = 16;
    /// <summary>
    /// Changing Iterations or KeySize makes every stored verifier and wrapped key fail to open.
    /// </summary>
    private const int Iterations = 210_000;

    public byte[] CreateSalt() => RandomNumberGenerator.GetBytes(SaltSize);

    public byte[] DeriveKey(string code, byte[] salt)
        => Rfc2898DeriveBytes.Pbkdf2(code, salt, Iterations, HashAlgorithmName.SHA256, KeySize);

    /// <summary>AES-256-GCM envelope: nonce | ciphertext | tag.</summary>
    public byte[] Seal(byte[] key, byte[] plaintext)
    {
        // The layout is a 12-byte nonce, then ciphertext as long as the plaintext, then a 16-byte
        // tag. A 5-byte plaintext gives a 33-byte envelope.
        var envelope = new byte[NonceSize + plaintext.Length + TagSize];
        var nonce = envelope.AsSpan(0, NonceSize);
        // Every call draws a fresh random nonce; GCM must never reuse a nonce with the same key.
        RandomNumberGenerator.Fill(nonce);
        using var aes = new AesGcm(key, TagSize);
        aes.Encrypt(nonce, plaintext, envelope.AsSpan(NonceSize, plaintext.Length), envelope.AsSpan(NonceSize + plaintext.Length));
        return envelope;
    }

    /// <summary>Opens an envelope made by Seal; a wrong key or a changed byte throws CryptographicException.</summary>
    public byte[] Open(byte[] key, byte[] envelope)
    {
        // The minimum is 28 bytes; an envelope of exactly 28 bytes opens to an empty plaintext.
        if (envelope.Length < NonceSize + TagSize)
            throw new CryptographicException("The envelope is too short.");
        var plaintext = new byte[envelope.Length - NonceSize - TagSize];
        using var aes = new AesGcm(key, TagSize);
        aes.Decrypt(envelope.AsSpan(0, NonceSize), envelope.AsSpan(NonceSize, plaintext.Length), envelope.AsSpan(NonceSize + plaintext.Length), plaintext);
        return plaintext;
    }
}
