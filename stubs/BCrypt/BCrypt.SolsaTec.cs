// Stand-in for the BCrypt class the client's code calls (CheckPassword, HashPassword, GenerateSalt;
// its library is not in the source). It hands on to the served BCrypt.Net-Next package.
namespace SolsaTec
{
    internal static class BCrypt
    {
        internal static string GenerateSalt()
        {
            return global::BCrypt.Net.BCrypt.GenerateSalt();
        }

        internal static string HashPassword(string password, string salt)
        {
            return global::BCrypt.Net.BCrypt.HashPassword(password, salt);
        }

        internal static bool CheckPassword(string password, string hashed)
        {
            return global::BCrypt.Net.BCrypt.Verify(password, hashed);
        }
    }
}
