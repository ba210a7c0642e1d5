// Stands in for the XWeb gateway's card handling: the RSA key whose modulus the gateway hands out
// through PublicKeyRetrievalTransaction, and the reading of what the client encrypts with it
// (Common.Utilities' SecureCardData.GenerateEncryptedSwipe and VelraLio.Transactions' CheckBasedTransaction:
// RSA PKCS#1 v1.5, exponent 65537, hex text of "<Track>track1track2</Track>",
// "<AcctNum>n</AcctNum><ExpDate>MMYY</ExpDate>" or "<AccountNumber>..</AccountNumber><RoutingNumber>..</RoutingNumber>").
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Stubs.Gateway
{
    /// <summary>A card as the gateway read it: number, expiry (MMYY), name and where the number came from.</summary>
    internal class Card
    {
        public string Number;
        public string ExpDate = "";
        public string Name = "";
        public string Source = "Manual";

        public string Masked
        {
            get { return new string('X', Math.Max(0, Number.Length - 4)) + Number.Substring(Math.Max(0, Number.Length - 4)); }
        }

        public string Brand
        {
            get { return Cards.Brand(Number); }
        }

        public bool PassesLuhn
        {
            get { return Cards.Luhn(Number); }
        }
    }

    /// <summary>A bank account of a check, as the gateway read it.</summary>
    internal class BankAccount
    {
        public string AccountNumber;
        public string RoutingNumber;

        public string Masked
        {
            get { return new string('X', Math.Max(0, AccountNumber.Length - 4)) + AccountNumber.Substring(Math.Max(0, AccountNumber.Length - 4)); }
        }

        /// <summary>The ABA checksum of a nine-digit routing number: 3·(d1+d4+d7) + 7·(d2+d5+d8) + (d3+d6+d9) ≡ 0 (mod 10).</summary>
        public bool RoutingNumberIsValid
        {
            get
            {
                if (RoutingNumber == null || !Regex.IsMatch(RoutingNumber, "^[0-9]{9}$"))
                {
                    return false;
                }
                var d = RoutingNumber.Select(c => c - '0').ToArray();
                return (3 * (d[0] + d[3] + d[6]) + 7 * (d[1] + d[4] + d[7]) + d[2] + d[5] + d[8]) % 10 == 0
                       && Regex.IsMatch(AccountNumber ?? "", "^[0-9]{4,17}$");
            }
        }
    }

    internal class Cards
    {
        private readonly RSACryptoServiceProvider _rsa = new RSACryptoServiceProvider(2048);

        /// <summary>The public key modulus, as hex text, handed out to clients.</summary>
        public string Modulus
        {
            get { return string.Concat(_rsa.ExportParameters(false).Modulus.Select(b => b.ToString("X2"))); }
        }

        /// <summary>Decrypts what a client encrypted with the modulus; null when it can't be read.</summary>
        public string Decrypt(string hex)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(hex) || hex.Length % 2 != 0)
                {
                    return null;
                }
                var bytes = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
                return Encoding.UTF8.GetString(_rsa.Decrypt(bytes, false));
            }
            catch (CryptographicException)
            {
                return null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>The card in decrypted card data: tracks (track 1 first, else track 2) or a keyed number and expiry.</summary>
        public static Card ReadCard(string clear)
        {
            var track = Element(clear, "Track");
            if (track != null)
            {
                var track1 = Regex.Match(track, @"%B([0-9]{12,19})\^([^^]*)\^([0-9]{2})([0-9]{2})");
                if (track1.Success)
                {
                    return new Card { Number = track1.Groups[1].Value, Name = track1.Groups[2].Value.Trim(), ExpDate = track1.Groups[4].Value + track1.Groups[3].Value, Source = "Track1" };
                }
                var track2 = Regex.Match(track, @";([0-9]{12,19})=([0-9]{2})([0-9]{2})");
                if (track2.Success)
                {
                    return new Card { Number = track2.Groups[1].Value, ExpDate = track2.Groups[3].Value + track2.Groups[2].Value, Source = "Track2" };
                }
                return null;
            }
            var number = Element(clear, "AcctNum");
            if (number == null || !Regex.IsMatch(number, "^[0-9]{12,19}$"))
            {
                return null;
            }
            return new Card { Number = number, ExpDate = Element(clear, "ExpDate") ?? "", Source = "Manual" };
        }

        /// <summary>The bank account in decrypted check data; null when either number is missing.</summary>
        public static BankAccount ReadBankAccount(string clear)
        {
            var account = Element(clear, "AccountNumber");
            var routing = Element(clear, "RoutingNumber");
            return account == null || routing == null ? null : new BankAccount { AccountNumber = account, RoutingNumber = routing };
        }

        public static bool Luhn(string number)
        {
            if (string.IsNullOrEmpty(number) || !number.All(char.IsDigit))
            {
                return false;
            }
            var sum = 0;
            for (var i = 0; i < number.Length; i++)
            {
                var digit = number[number.Length - 1 - i] - '0';
                if (i % 2 == 1)
                {
                    digit *= 2;
                    if (digit > 9)
                    {
                        digit -= 9;
                    }
                }
                sum += digit;
            }
            return sum % 10 == 0;
        }

        public static string Brand(string number)
        {
            if (number.StartsWith("4"))
            {
                return "Visa";
            }
            if (Regex.IsMatch(number, "^(5[1-5]|2[2-7])"))
            {
                return "MasterCard";
            }
            if (Regex.IsMatch(number, "^3[47]"))
            {
                return "American Express";
            }
            if (Regex.IsMatch(number, "^(6011|65|64[4-9])"))
            {
                return "Discover";
            }
            if (Regex.IsMatch(number, "^35"))
            {
                return "JCB";
            }
            if (Regex.IsMatch(number, "^3(0[0-5]|[689])"))
            {
                return "Diners Club";
            }
            return "Unknown";
        }

        private static string Element(string text, string name)
        {
            var match = Regex.Match(text ?? "", "<" + name + ">(.*?)</" + name + ">", RegexOptions.Singleline);
            return match.Success ? match.Groups[1].Value.Trim() : null;
        }
    }
}
