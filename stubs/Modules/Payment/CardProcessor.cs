// Stand-in for the card payment processor: approves a Luhn-valid number whose expiry is not past, declines the rest.
using System;
using System.Linq;
using Welririx.Core;

namespace Welririx.PaymentServer
{
    public class CardAuthorization
    {
        public bool IsApproved;
        public string ReferenceNumber;
        public string ApprovalCode;
        public string ResponseCode;
        public string ResponseMessage;
    }

    public static class CardProcessor
    {
        static int next;

        public static CardAuthorization Authorize(string cardNumber, DateTime expires, decimal amount)
        {
            string digits = cardNumber ?? "";
            CardAuthorization a = new CardAuthorization();
            a.ReferenceNumber = ServerApplication.GetDateNow().ToString("yyMMddHHmmss") + (++next % 100).ToString("00");
            if (digits.Length < 12 || !digits.All(char.IsDigit) || !Luhn(digits))
            {
                a.ResponseCode = "14";
                a.ResponseMessage = "Invalid card number";
            }
            else if (expires < ServerApplication.GetDateNow().Date.AddDays(1 - ServerApplication.GetDateNow().Day))
            {
                a.ResponseCode = "54";
                a.ResponseMessage = "Expired card";
            }
            else if (amount <= 0)
            {
                a.ResponseCode = "13";
                a.ResponseMessage = "Invalid amount";
            }
            else
            {
                a.IsApproved = true;
                a.ResponseCode = "00";
                a.ResponseMessage = "Approved";
                a.ApprovalCode = (Math.Abs((digits + a.ReferenceNumber).GetHashCode()) % 1000000).ToString("000000");
            }
            return a;
        }

        static bool Luhn(string digits)
        {
            int sum = 0;
            for (int i = 0; i < digits.Length; i++)
            {
                int d = digits[digits.Length - 1 - i] - '0';
                if (i % 2 == 1)
                {
                    d = d * 2 > 9 ? d * 2 - 9 : d * 2;
                }
                sum += d;
            }
            return sum % 10 == 0;
        }
    }
}
