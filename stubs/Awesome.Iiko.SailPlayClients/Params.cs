// Stand-in for the SailPlay client library (Awesome.Iiko.SailPlayClients): keys of the request parameters.
namespace Awesome.Iiko.SailPlayClients.Params
{
    /// <summary>How a guest is identified.</summary>
    public enum UserIdParam
    {
        Phone,
        phone = Phone,
        CardNumber,
        card_number = CardNumber
    }

    /// <summary>How the guest merged away is identified.</summary>
    public enum FromUserParam
    {
        phone,
        card_number
    }

    /// <summary>How the guest merged into is identified.</summary>
    public enum ToUserParam
    {
        phone,
        card_number
    }

    /// <summary>Profile fields a guest update may change.</summary>
    public enum UpdateUserParam
    {
        FirstName,
        LastName,
        MiddleName,
        BirthDay,
        Sex
    }

    /// <summary>Fields of a purchase request.</summary>
    public enum CreatePurchaseParam
    {
        DocumentNum,
        PurchaseType,
        CalcId,
        FieldsAttributes,
        Promocodes,
        PointsSum,
        Cart
    }

    /// <summary>Fields of a cart calculation request.</summary>
    public enum CalcParam
    {
        UserPhone,
        CouponNumbers,
        Cart,
        Verbose
    }
}
