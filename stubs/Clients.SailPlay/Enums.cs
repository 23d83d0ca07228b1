// Stand-in for the maker's Clients.SailPlay (SailPlay loyalty API client): enums and request params, written from this project's callers.
using System;

namespace Clients.SailPlay.Enums
{
    // Callers read every success as the zero value (`Status != default` means failure), under four spellings.
    public enum ResponceStatus { Ok = 0, OK = Ok, Success = Ok, Default = Ok, Error = 1 }

    // Callers treat default(Gender) as "not set".
    public enum Gender { Unknown, Male, Female }
}

namespace Clients.SailPlay.Params
{
    public enum UserIdParam { Phone = 0, PhoneNumber = Phone, Card, PartnerKey }

    public enum FromUserParam { CardNumber }

    public enum ToUserParam { Phone }

    public enum UpdateUserParam { DOB, Lastname, Name, Patronymic, Sex }

    public enum CalcParam { Phone, UsePromocodes, Cart, Verbose, Attributes, OrderType, Device }

    public enum CreatePurchaseParam { ExtOrderId, PromocodeActivationsArray, MaxPointsPayment, Cart, DeliveryType, Attributes }

    public class AddTagsParams
    {
        public Guid CashierId { get; set; }
        public string CashierName { get; set; }
    }
}
