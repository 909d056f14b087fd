// Stand-in for SPhoneParserLib, Skype's phone-number recognizer (a COM library): finds the phone
// numbers in a text through libphonenumber-csharp. Only what WebLib calls.
using PhoneNumbers;
using System.Collections.Generic;

namespace SPhoneParserLib
{
    public interface PhoneNumberRecognizer
    {
        FoundSkypeNumberCollection Parse(string Text, string DefaultCountry, string DefaultArea, string Language, bool AllowShort, bool AllowLocal);
    }

    public class PhoneNumberRecognizerClass : PhoneNumberRecognizer
    {
        /// <summary>
        /// Finds the numbers in Text. DefaultCountry (a region such as "DE") lets numbers without a
        /// leading + be found; the other arguments are not used by WebLib and are left alone.
        /// </summary>
        public FoundSkypeNumberCollection Parse(string Text, string DefaultCountry, string DefaultArea, string Language, bool AllowShort, bool AllowLocal)
        {
            PhoneNumberUtil util = PhoneNumberUtil.GetInstance();
            FoundSkypeNumberCollection found = new FoundSkypeNumberCollection();

            foreach (PhoneNumberMatch match in util.FindNumbers(Text, DefaultCountry == "" ? null : DefaultCountry))
            {
                found.Add(new FoundSkypeNumber(util.Format(match.Number, PhoneNumberFormat.E164), util.Format(match.Number, PhoneNumberFormat.INTERNATIONAL)));
            }
            return found;
        }
    }

    /// <summary>The numbers found, counted from 1 as COM collections are.</summary>
    public class FoundSkypeNumberCollection
    {
        private List<FoundSkypeNumber> numbers = new List<FoundSkypeNumber>();

        public int Count { get { return numbers.Count; } }
        public FoundSkypeNumber this[int Index] { get { return numbers[Index - 1]; } }

        internal void Add(FoundSkypeNumber number)
        {
            numbers.Add(number);
        }
    }

    public class FoundSkypeNumber
    {
        internal FoundSkypeNumber(string numberToCall, string numberToDisplay)
        {
            NumberToCall = numberToCall;
            NumberToDisplay = numberToDisplay;
        }

        public string NumberToCall { get; }
        public string NumberToDisplay { get; }
    }
}
