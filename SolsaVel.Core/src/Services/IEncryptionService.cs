/*
 * Encrypts and decrypts strings, writes encrypted bytes to a file, and generates pincodes whose
 * length defaults to 6.
 */
namespace SolsaVel.Core.Services
{
    public interface IEncryptionService
    {
        string GenerateRandomPincode(int length = 6);

        string Encrypt(string data);
        string Decrypt(string data);
        bool EncryptBytesToFile(string fileName, byte[] data);
    }
}
