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
    private const int KeySize = 32;
    private const int NonceSize = 12; // AES-GCM standard nonce size
    private const int TagSize = 16;
    private const int Iterations = 210_000;
}
