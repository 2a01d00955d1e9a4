// Stand-in for the backend's billing: payment/paymentInfo checks the card form and its user and
// takes no payment, so every answer says nothing was paid.
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandIn.Server
{
    public static class Payment
    {
        public static void Map(WebApplication app, Store store)
        {
            app.MapPost("/payment/paymentInfo", async (HttpRequest request) =>
            {
                IFormCollection form = await ServerStandIn.Form(request);
                return store.Locked(() =>
                {
                    if (new[] { "fullname", "planType", "cardNumber", "expireDate", "cvv" }.Any(f => string.IsNullOrEmpty(form[f])))
                        return Results.Json(new { success = false, message = "Missing payment fields" }, statusCode: 400);
                    if (store.FindUser(form["email"]) == null)
                        return Results.Json(new { success = false, message = "User not found" }, statusCode: 404);
                    return Results.Json(new { success = false, message = "PaymentDeclined" });
                });
            });
        }
    }
}
