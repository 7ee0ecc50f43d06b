namespace SolsaTec.Helpers
{
    /// <summary>
    /// What a solved captcha hands back, sent along with a login, e-mail check or phone message
    /// request. An empty instance means no captcha was shown.
    /// </summary>
    public class CaptchaInfo
    {
        public string CustomTicket { get; set; }
        public string Exp { get; set; }
        public string Sig { get; set; }
        public bool Reusable { get; set; }
        public string Ticket { get; set; }
        public string RandStr { get; set; }
    }
}
