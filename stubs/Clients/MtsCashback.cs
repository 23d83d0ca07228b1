// Stand-in for the maker's Clients.MtsCashback (MTS Cashback certificate API client), written from this project's callers; an in-memory certificate service.
using System;
using System.Collections.Generic;
using System.Net;
using Clients.MtsCashback.Enums;
using Clients.MtsCashback.Interfaces;
using Clients.MtsCashback.Models;
using RestSharp;

namespace Clients.MtsCashback.Enums
{
    public enum PromocodeStatus { Activated, SENT_TO_CASHIER }
}

namespace Clients.MtsCashback.Models
{
    public class MtsCashbackConfig
    {
        public string Server { get; set; }
        public string AuthorizationToken { get; set; }
    }

    public class CertificateNotification
    {
        public string PartnerId { get; set; }
        public string Promocode { get; set; }
        public PromocodeStatus PromocodeStatus { get; set; }
        public DateTime Time { get; set; }
    }
}

namespace Clients.MtsCashback.Interfaces
{
    public interface ICertificateClient
    {
        RestResponse PostNotify(CertificateNotification notification);
    }
}

namespace Clients.MtsCashback.Clients
{
    public class CertificateClient : ICertificateClient
    {
        // The in-memory certificate service shared by all clients: accepted tokens and the notifications it accepted.
        public static readonly HashSet<string> Tokens = new HashSet<string>();
        public static readonly List<CertificateNotification> Notifications = new List<CertificateNotification>();

        private readonly MtsCashbackConfig _config;

        public CertificateClient(MtsCashbackConfig config) => _config = config;

        public RestResponse PostNotify(CertificateNotification notification)
        {
            lock (Tokens)
            {
                var code = !Tokens.Contains(_config.AuthorizationToken ?? "") ? HttpStatusCode.Forbidden
                    : string.IsNullOrEmpty(notification.Promocode) ? HttpStatusCode.BadRequest
                    : HttpStatusCode.OK;
                if (code == HttpStatusCode.OK) Notifications.Add(notification);
                return Rest.Reply<object>(code);
            }
        }
    }
}
