using Newtonsoft.Json;

namespace Plugin.SailPlay.App.Models
{
    /// <summary>
    /// Код быстрого чекина «s_p:{json}»: гость, промокод и токен Yandex Pay
    /// </summary>
    public class QuickCheckin
    {
        [JsonProperty("promocode")]
        public string Promocode { get; set; }

        [JsonProperty("guest_info")]
        public QuickCheckinGuestInfo GuestInfo { get; set; }
    }

    /// <summary>
    /// Guest block of the quick check-in JSON. The phone identifies the guest.
    /// </summary>
    public class QuickCheckinGuestInfo
    {
        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("yandex_payment_token")]
        public string YandexPaymentToken { get; set; }
    }
}
