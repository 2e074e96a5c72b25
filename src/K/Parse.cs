/*
 * Parses boolean text without regard to case, accepting "true"/"false" and "1"/"0".
 */
namespace K {
    using System;


    public static class Parse {
        public static bool BoolTryParse(string inVal, out bool oVal) {
            // Lowercasing lets "TRUE" match; a null input throws here.
            inVal = inVal.ToLower();
            if(inVal=="true" || inVal=="1") {
                oVal = true;
                return true;
            }
            if(inVal=="false" || inVal=="0") {
                oVal = false;
                return true;
            }

            // Any other text, such as "yes", fails and sets oVal to false.
            oVal = false;
            return false;
        }
    } //class Parse
} //namespace K
