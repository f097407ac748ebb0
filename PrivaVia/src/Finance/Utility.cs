/*
 * Formats money and payment frequencies as text. GetMoneyText drops the sign, spells each digit of
 * the whole part with a word from NumberText, joins the words with dashes and appends the cents as
 * two digits. GetCollectFreqAsText maps payments per year to a phrase, or to an empty string for
 * any other count.
 */
using System;

namespace PrivaVia.Finance
{
    public class Utility
    {
        private static string[] NumberText = new string[]{"nul", "et", "to", "tre", "fire", "fem", "seks",
                                                "syv", "otte", "ni"};

        public static string GetMoneyText(decimal amount)
        {
            amount = Math.Abs(amount);
            decimal remainder = amount - Math.Floor(amount);
            string moneyText = String.Format("{0:D2}", (int)(remainder * 100));
            int digits = (int)Math.Floor(amount);
            // For 12.5 the cents text is "50", then digits 2 and 1 are prepended to give
            // "et-to-50". The do-loop makes 0 give "nul-00".
            do
            {
                moneyText = NumberText[digits % 10] + "-" + moneyText;
                digits = digits / 10;
            } while (digits > 0);
            return moneyText;
        }
        public static string GetCollectFreqAsText(int freq)
        {
            switch (freq)
            {
                case 1:
                    return "årligt";
                case 2:
                    return "halvårligt";
                case 4:
                    return "per kvartal";
                case 6:
                    return "hver 2. måned";
                case 12:
                    return "månedligt";
                default:
                    return "";
            }
        }
    }
}
