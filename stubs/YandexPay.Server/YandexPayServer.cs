// Stand-in for the Yandex Pay merchant API (the three endpoints YPayClient calls): an HttpListener server on 127.0.0.1 keeping orders in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace YandexPay.Server
{
    public class ServerOperation
    {
        public string OperationType { get; set; }
        public string Status { get; set; }
        public decimal Amount { get; set; }
        public string ExternalOperationId { get; set; }
    }

    public class ServerOrder
    {
        public string OrderId { get; set; }
        public decimal Amount { get; set; }
        public decimal Refunded { get; set; }
        public string PaymentToken { get; set; }
        public string PaymentStatus { get; set; }
        public string Reason { get; set; }
        public List<ServerOperation> Operations { get; } = new List<ServerOperation>();
    }

    // An order is PENDING when created and CAPTURED at its first status read, unless its payment token is declined:
    // then it stays PENDING with reason NOT_ENOUGH_FUNDS and a failed PAYMENT operation. A refund of the rest makes it
    // REFUNDED, a smaller one PARTIALLY_REFUNDED.
    public class YandexPayServer : IDisposable
    {
        private readonly string _apiKey;
        private readonly HttpListener _listener = new HttpListener();

        public int Port { get; }
        public string BaseUrl => $"http://127.0.0.1:{Port}";
        public Dictionary<string, ServerOrder> Orders { get; } = new Dictionary<string, ServerOrder>();
        public HashSet<string> DeclinedTokens { get; } = new HashSet<string>();

        public YandexPayServer(string apiKey, int port = 0)
        {
            _apiKey = apiKey;
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            _listener.Prefixes.Add(BaseUrl + "/");
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await _listener.GetContextAsync().ConfigureAwait(false); }
                    catch { return; }
                    _ = Task.Run(() => Serve(context));
                }
            });
        }

        public void Stop()
        {
            if (_listener.IsListening) _listener.Stop();
        }

        public void Dispose()
        {
            Stop();
            _listener.Close();
        }

        private void Serve(HttpListenerContext context)
        {
            int code;
            object body;
            try
            {
                (code, body) = Handle(context.Request);
            }
            catch (Exception ex)
            {
                (code, body) = Fail(400, ex.Message);
            }
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
            var response = context.Response;
            response.StatusCode = code;
            response.ContentType = "application/json";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private static (int, object) Fail(int code, string reason) => (code, new { code, status = "fail", reason });

        private static (int, object) Ok(object data) => (200, new { code = 200, status = "success", data });

        private static string Money(decimal amount) => amount.ToString("0.00", CultureInfo.InvariantCulture);

        private static object View(ServerOrder o) => new
        {
            order = new { orderId = o.OrderId, paymentStatus = o.PaymentStatus, orderAmount = Money(o.Amount), reason = o.Reason },
            operations = o.Operations.Select(p => new { operationType = p.OperationType, status = p.Status, amount = Money(p.Amount), externalOperationId = p.ExternalOperationId })
        };

        private (int, object) Handle(HttpListenerRequest request)
        {
            if (request.Headers["Authorization"] != $"Api-Key {_apiKey}")
                return Fail(401, "UNAUTHORIZED: invalid Api-Key");
            var path = request.Url.AbsolutePath;
            var json = request.HasEntityBody ? JObject.Parse(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd()) : null;
            lock (Orders)
            {
                if (request.HttpMethod == "POST" && path == "/api/merchant/v1/orders/quickpay/cpqr")
                    return Create(json);
                var match = Regex.Match(path, "^/api/merchant/v1/orders/([^/]+)$");
                if (request.HttpMethod == "GET" && match.Success)
                    return Status(Uri.UnescapeDataString(match.Groups[1].Value));
                match = Regex.Match(path, "^/api/merchant/v2/orders/([^/]+)/refund$");
                if (request.HttpMethod == "POST" && match.Success)
                    return Refund(Uri.UnescapeDataString(match.Groups[1].Value), json);
                return Fail(404, $"NOT_FOUND: {request.HttpMethod} {path}");
            }
        }

        private (int, object) Create(JObject json)
        {
            var id = (string)json?["orderId"];
            var token = (string)json?["paymentToken"];
            if (string.IsNullOrEmpty(id) || !decimal.TryParse((string)json["orderAmount"], NumberStyles.Number, CultureInfo.InvariantCulture, out var amount) || amount <= 0)
                return Fail(400, "INVALID_REQUEST: orderId and a positive orderAmount are required");
            if (string.IsNullOrWhiteSpace(token))
                return Fail(400, "INVALID_BST: payment token is missing");
            if (Orders.ContainsKey(id))
                return Fail(409, "Quickpay payment already exists");
            var declined = DeclinedTokens.Contains(token);
            var order = new ServerOrder
            {
                OrderId = id, Amount = amount, PaymentToken = token, PaymentStatus = "PENDING",
                Reason = declined ? "NOT_ENOUGH_FUNDS" : null
            };
            order.Operations.Add(new ServerOperation { OperationType = "PAYMENT", Status = declined ? "FAIL" : "PENDING", Amount = amount });
            Orders[id] = order;
            return Ok(View(order));
        }

        private (int, object) Status(string id)
        {
            if (!Orders.TryGetValue(id, out var order))
                return Fail(404, $"ORDER_NOT_FOUND: {id}");
            var payment = order.Operations[0];
            // In this stub, the first status read of a pending order marks it CAPTURED and its
            // payment SUCCESS; the real service changes the status only when the customer's
            // payment actually goes through.
            if (order.PaymentStatus == "PENDING" && payment.Status == "PENDING")
            {
                order.PaymentStatus = "CAPTURED";
                payment.Status = "SUCCESS";
            }
            return Ok(View(order));
        }

        private (int, object) Refund(string id, JObject json)
        {
            if (!Orders.TryGetValue(id, out var order))
                return Fail(404, $"ORDER_NOT_FOUND: {id}");
            if (order.PaymentStatus != "CAPTURED" && order.PaymentStatus != "PARTIALLY_REFUNDED")
                return Fail(400, $"ORDER_NOT_CAPTURED: order is {order.PaymentStatus}");
            if (!decimal.TryParse((string)json?["refundAmount"], NumberStyles.Number, CultureInfo.InvariantCulture, out var amount)
                || amount <= 0 || amount > order.Amount - order.Refunded)
                return Fail(400, $"INVALID_AMOUNT: {Money(order.Amount - order.Refunded)} can be refunded");
            var operation = new ServerOperation { OperationType = "REFUND", Status = "SUCCESS", Amount = amount, ExternalOperationId = (string)json["externalOperationId"] };
            order.Refunded += amount;
            order.PaymentStatus = order.Refunded == order.Amount ? "REFUNDED" : "PARTIALLY_REFUNDED";
            order.Operations.Add(operation);
            return Ok(new { operation = new { operationType = operation.OperationType, status = operation.Status, amount = Money(amount), externalOperationId = operation.ExternalOperationId } });
        }
    }
}
