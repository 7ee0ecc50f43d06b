/*
 * Single-field payloads naming the email, setup URL or phone that a sign-in step needs.
 */
namespace SolsaTec.Connection
{
    public struct NeedEmailAuthPayload {
        public string email;
    }

    public struct NeedSetupTfAuthPayload {
        public string url;
    }

    public struct NeedSmsAuthPayload {
        public string phone;
    }
}
