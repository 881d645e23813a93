using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace RenroLor
{
    /// <summary>
    /// Konverzni funkce.
    /// </summary>
    public class NLConvs
    {
        /// <summary>
        /// Za nasledujicich okolnosti se test casti cisla pokusi nejprve interpretovat "uhlazeny". tzn. vylouci se znaky desetinne priky u FP cisel.
        /// True: plati za predpokladu ze pouzivame jinou kulturu nez anglickou.
        /// </summary>
        public static bool SAFE_FLOATING_POINT_DETECTING = false;
        /// <summary>
        /// Znak v retezci stringu, ktery nahrazujeme v konvernzni funkci datumu, ktera pouziva interpretaci data podle zvolene kultury.
        /// </summary>
        public static string __DecimalParseCharFrom = ".";
        /// <summary>
        /// Znak v retezci stringu, ktery je navrzen pro nahrazeni.
        /// </summary>
        public static string __DecimalParseCharTo = ",";
       
        /// <summary>
        /// Parse date format is not propertly recognized allways and changing is dependends many userLocale variables. (in Czech repulic is standard date dd.mm.yyyy - have to be redefined).
        /// </summary>
        public static string DateTimeParseFormat
        {
            get { return dateTimeParseFormat; }
            // Only the first value ever assigned is kept as the backup. Later sets do not replace
            // it, and the built-in dd.MM.yyyy is never backed up.
            set { if (dtpf_backup == string.Empty) dtpf_backup = value; dateTimeParseFormat = value; }
        }
        private static string dateTimeParseFormat = @"dd.MM.yyyy";
        /// <summary>
        /// Used to calling function: ResetDateTimeParseFormat().
        /// </summary>
        private static string dtpf_backup = string.Empty;

        /// <summary>
        /// Used to recognize date format by given text. Using by PDateTime function.
        /// </summary>
        public static System.Globalization.CultureInfo DateTimeRecognized = null;

        /// <summary>
        /// Set once the fallback date format has recognized a date.
        /// </summary>
        private static bool date_recognized = false;

        /// <summary>
        /// Resets date format for parsing string date to typical value.
        /// </summary>
        public static void ResetDateTimeParseFormat()
        {
            // Does nothing until the setter has been used at least once. After that it restores
            // the first value that was set.
            if (dtpf_backup == string.Empty) return;
            dateTimeParseFormat = dtpf_backup;
        }

        /// <summary>
        /// Vrati typ objektu jako typ objektu a nepodporuje typ null.
        /// </summary>
        /// <typeparam name="T">typ objektu, ktery se predava jako parametr fce</typeparam>
        /// <param name="obj">prezdany objekt</param>
        /// <returns>typ objektu</returns>
        public static Type GetObjectType<T>(T obj)
        {
            Type type = null;
            // A null argument yields the static type T. For example, passing a null string gives
            // typeof(string) rather than an exception.
            if (obj == null)
            {
                type = typeof(T);
            }
            else
            {
                type = obj.GetType();
            }
            return type;
        }


        #region PARSE: float, double, decimal; uses only "." - as floating point

        /// <summary>
        /// Autodetct floating point type.
        /// </summary>
        private static bool detected_FP = false;
        private static string symbolFP = ",";
        /// <summary>
        /// Finds the current culture's decimal symbol by trial parses, "." first, then ",", with no
        /// thousands separator allowed (so a culture that groups with "." does not read it as the
        /// decimal symbol). The result is cached only when one of them parses. If neither does,
        /// the test is repeated on the next call.
        /// </summary>
        private static void autoDetectFP()
        {
            if (detected_FP) return; //autodetected only when itis needed - for faster use of these functions

            string cislo = "123.456";
            float t = 0f;
            if (float.TryParse(cislo, NumberStyles.Float, null, out t))
            {
                symbolFP = ".";
            }
            else
            {
                if (float.TryParse("123,456", NumberStyles.Float, null, out t))
                {
                    symbolFP = ",";
                }
                else
                {
                    symbolFP = string.Empty;//we haven't detected floating point
                }
            }
            if (symbolFP != string.Empty)
            {
                detected_FP = true;
            }
        }

        /// <summary>
        /// Detects floating point type.
        /// </summary>
        /// <returns>Result of detecting currently running setting of floating point type '.' or ','. Other conversions return empty string there.</returns>
        public static string AutodetectFloatingPoint()
        {
            // Clears the cache so a culture change made since the last detection is picked up.
            detected_FP = false;//reinit
            autoDetectFP();
            return symbolFP;
        }

        		/// <summary>
		/// Bez vyvolani vyjimky na konvernzi: parse decimal.
		/// Pro retezec noDefVal se snazi opravit desetinnou teckou.
		/// Pokud najde ',', tak jej prevede na . a pokud najde '.' tak je
		/// prevede na ','
		/// Zanemarena pokusu prevadet cislo s thousand serapator.
		/// </summary>
		/// <param name="number"></param>
		/// <param name="defValue"></param>
		/// <returns></returns>
        [Obsolete("Use PDecimal()", true)]
		public static decimal PDecimalSafe(object number, decimal defValue = 0)
		{
			return PDecimal(number, defValue);
		}

        /// <summary>
        /// Bez vyvolani vyjimky na konvernzi: parse decimal.
        /// Pro retezec noDefVal se snazi opravit desetinnou teckou.
        /// Pokud najde ',', tak jej prevede na . a pokud najde '.' tak je
        /// prevede na ','
        /// Zanemarena pokusu prevadet cislo s thousand serapator.
        /// </summary>
        /// <param name="number"></param>
        /// <param name="defValue"></param>
        /// <returns></returns>
        public static decimal PDecimal(object number, decimal defValue = 0)
        {
            if (number == null) return defValue;
            string val = number.ToString();
            if (val == string.Empty) return defValue;

            decimal tmp = defValue;
            // Safe mode parses the text as given first. Only on failure does it swap the separator
            // once. For example, in a culture that uses ",", "1.5" fails, becomes "1,5" and parses
            // as 1.5. If both tries fail, defValue is returned.
            if (SAFE_FLOATING_POINT_DETECTING)
            {
                if (!decimal.TryParse(val, out tmp))
                {
                    if (val.Contains(","))
                    {
                        val = val.Replace(",", ".");
                    }
                    else
                    {
                        val = val.Replace(".", ",");
                    }
                    if (!decimal.TryParse(val, out tmp))
                    {
                        return defValue;
                    }
                }
                return tmp;
            }
            else
            {
                autoDetectFP();
                // Both "," and "." become the detected symbol, so "1.5" and "1,5" read alike. Text
                // that carries both, such as "1,234.5", turns into "1.234.5", fails the parse and
                // yields defValue.
                val = val.Replace(",", symbolFP).Replace(".", symbolFP);
                if (!decimal.TryParse(val, out tmp)) tmp = defValue;
            }
            return tmp;
        }

        /// <summary>
		/// Bez vyvolani vyjimky na konvernzi: parse float.
		/// </summary>
		/// <param name="number"></param>
		/// <param name="defValue"></param>
		/// <returns></returns>
        [Obsolete("Use PFloat()", true)]
		public static float PFloatSafe(object number, float defValue = 0)
		{
			return PFloat(number, defValue);
		}

        /// <summary>
        /// Bez vyvolani vyjimky na konvernzi: parse float.
        /// </summary>
        /// <param name="number"></param>
        /// <param name="defValue"></param>
        /// <returns></returns>
        public static float PFloat(object number, float defValue = 0)
        {
            if (number == null) return defValue;
            string val = number.ToString();
            if (val == string.Empty) return defValue;
            float tmp = defValue;
            if (SAFE_FLOATING_POINT_DETECTING)
            {
                // Same two-step rule as PDecimal, applied to float.
                if (!float.TryParse(val, out tmp))
                {
                    if (val.Contains(","))
                    {
                        val = val.Replace(",", ".");
                    }
                    else
                    {
                        val = val.Replace(".", ",");
                    }
                    if (!float.TryParse(val, out tmp))
                    {
                        return defValue;
                    }
                }
                return tmp;
            }
            else
            {
                autoDetectFP();
                // Same separator normalisation as PDecimal. Unparsable text yields defValue.
                val = val.Replace(",", symbolFP).Replace(".", symbolFP);
                if (!float.TryParse(val, out tmp)) tmp = defValue;
            }
            return tmp;
        }

        /// <summary>
		/// Bez vyvolani vyjimky na konvernzi: parse float.
		/// </summary>
		/// <param name="number"></param>
		/// <param name="defValue"></param>
		/// <returns></returns>
        [Obsolete("Use PDouble()", true)]
		public static double PDoubleSafe(object number, double defValue = 0)
		{
			return PDouble(number, defValue);
		}

        /// <summary>
        /// Bez vyvolani vyjimky na konvernzi: parse float.
        /// </summary>
        /// <param name="number"></param>
        /// <param name="defValue"></param>
        /// <returns></returns>
        public static double PDouble(object number, double defValue = 0)
        {
            if (number == null) return defValue;
            string val = number.ToString();
            if (val == string.Empty) return defValue;
            double tmp = defValue;
            if (SAFE_FLOATING_POINT_DETECTING)
            {
                // Same two-step rule as PDecimal, applied to double.
                if (!double.TryParse(val, out tmp))
                {
                    if (val.Contains(","))
                    {
                        val = val.Replace(",", ".");
                    }
                    else
                    {
                        val = val.Replace(".", ",");
                    }
                    if (!double.TryParse(val, out tmp))
                    {
                        return defValue;
                    }
                }
                return tmp;
            }
            else
            {
                autoDetectFP();
                // Same separator normalisation as PDecimal. Unparsable text yields defValue.
                val = val.Replace(",", symbolFP).Replace(".", symbolFP);
                if (!double.TryParse(val, out tmp)) tmp = defValue;
            }
            return tmp;
        }
        #endregion


        /// <summary>
		/// Bez vyvolani vyjimky na konvernzi: parse int.
		/// </summary>
		/// <param name="number"></param>
		/// <param name="defValue"></param>
		/// <returns></returns>
        [Obsolete("Use PInt()", true)]
		public static int PIntSafe(object number, int defValue = 0)
		{
			return PInt(number, defValue);
		}

        /// <summary>
        /// Bez vyvolani vyjimky na konvernzi: parse int.
        /// </summary>
        /// <param name="number"></param>
        /// <param name="defValue"></param>
        /// <returns></returns>
        public static int PInt(object number, int defValue = 0)
        {
            if (number == null) return defValue;
            string val = number.ToString();
            if (val == string.Empty) return defValue;
            int tmp = defValue;
            // Uses the current culture. Fractions such as "1.5", stray text, and values beyond the
            // int range all yield defValue.
            if (!int.TryParse(val, out tmp)) tmp = defValue;
            return tmp;
        }

        /// <summary>
		/// Bez vyvolani vyjimky na konvernzi: parse int.
		/// </summary>
		/// <param name="number"></param>
		/// <param name="defValue"></param>
		/// <returns></returns>
        [Obsolete("Use PLong()", true)]
		public static long PLongSafe(object number, long defValue = 0)
		{
			return PLong(number, defValue);
		}

        /// <summary>
        /// Bez vyvolani vyjimky na konvernzi: parse int.
        /// </summary>
        /// <param name="number"></param>
        /// <param name="defValue"></param>
        /// <returns></returns>
        public static long PLong(object number, long defValue = 0)
        {
            if (number == null) return defValue;
            string val = number.ToString();
            if (val == string.Empty) return defValue;
            long tmp = defValue;
            // Values beyond the long range or non-integer text yield defValue.
            if (!long.TryParse(val, out tmp)) tmp = defValue;
            return tmp;
        }

		/// <summary>
		/// Bez vyvoleni vyjimky na konvernzi: parse bool.
		/// </summary>
		/// <param name="text"></param>
		/// <param name="defValue"></param>
		/// <returns></returns>
        [Obsolete("Use PBool()", true)]
		public static bool PBoolSafe(Object text, bool defValue = false)
		{
			return PBool(text, defValue);
		}

        /// <summary>
        /// Bez vyvoleni vyjimky na konvernzi: parse bool.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="defValue"></param>
        /// <returns></returns>
        public static bool PBool(Object text, bool defValue = false)
        {
            if (text == null) return defValue;
            string val = text.ToString();
            if (val == string.Empty) return defValue;
            // Any positive integer text counts as true, for example "1" or "42". Text like "0" or
            // "-3" goes on to bool.TryParse, fails there, and returns defValue. "true" and "False"
            // parse in any letter case.
            if (PInt(val) > 0) return true;
            bool tmp = defValue;
            if (!bool.TryParse(val, out tmp)) tmp = defValue;
            return tmp;
        }

        /// <summary>
		/// Bez vyvoleni vyjimky na konvernzi: parse byte.
		/// </summary>
		/// <param name="number"></param>
		/// <param name="defValue"></param>
		/// <returns></returns>
        [Obsolete("Use PByte()", true)]
		public static byte PByteSafe(object number, byte defValue = 0)
		{
			return PByte(number, defValue);
		}

        /// <summary>
        /// Bez vyvoleni vyjimky na konvernzi: parse byte.
        /// </summary>
        /// <param name="number"></param>
        /// <param name="defValue"></param>
        /// <returns></returns>
        public static byte PByte(object number, byte defValue = 0)
        {
            if (number == null) return defValue;
            string val = number.ToString();
            if (val == string.Empty) return defValue;
            byte tmp = defValue;
            // Out-of-range text such as "300" or "-1" yields defValue; it is not clamped.
            if (!byte.TryParse(val, out tmp)) tmp = defValue;
            return tmp;
        }

        /// <summary>
        /// Converzni funkce: int to byte. Cislo v intu orezava do rozsahu pro byte.
        /// </summary>
        /// <param name="number">integer cislo</param>
        /// <returns>ocesane cislo na data typu byte</returns>
        public static byte ToByte(int number)
        {
            // Clamps instead of overflowing: -5 gives 0 and 300 gives 255.
            if (number < 0) number = 0;
            if (number > byte.MaxValue) number = byte.MaxValue;
            return (byte)number;
        }

        /// <summary>
        /// Bez vyvoleni vyjimky na konvernzi: parse sbyte.
        /// </summary>
        /// <param name="number"></param>
        /// <param name="defValue"></param>
        /// <returns></returns>
        public static sbyte PSByte(object number, sbyte defValue = 0)
        {
            if (number == null) return defValue;
            string val = number.ToString();
            if (val == string.Empty) return defValue;
            sbyte tmp = defValue;
            if (!sbyte.TryParse(val, out tmp)) tmp = defValue;
            return tmp;
        }

        /// <summary>
        /// Konverzni funkce: int to sbyte. Cislo v intu orezava do rozsahu pro sbyte.
        /// </summary>
        /// <param name="number">integer cislo</param>
        /// <returns>ocesane cislo na data typu sbyte</returns>
        public static sbyte ToSByte(int number)
        {
            // Clamps to -128..127: 200 gives 127 and -200 gives -128.
            if (number < sbyte.MinValue) number = sbyte.MinValue;
            if (number > sbyte.MaxValue) number = sbyte.MaxValue;
            return (sbyte)number;
        }

		/// <summary>
		/// Bez vyvolani vyjimky na konvernzi: parse date.
		/// </summary>
		/// <param name="datum"></param>
		/// <returns></returns>
        [Obsolete("Use PDateTime()", true)]
		public static DateTime PDateTimeSafe(Object datum)
		{
			if (datum == null) return DateTime.MinValue;
			return PDateTime(datum, DateTime.MinValue);
		}

        /// <summary>
        /// Bez vyvolani vyjimky na konvernzi: parse date.
        /// </summary>
        /// <param name="datum"></param>
        /// <returns></returns>
        public static DateTime PDateTime(Object datum)
        {
            if (datum == null) return DateTime.MinValue;
            return PDateTime(datum, DateTime.MinValue);
        }

        /// <summary>
        /// Parsuje cas a v pripade, ze neni odchycen regularnim prubhem funkce zkousi vedet ledy se neco da odchytit pomoci formatu dd.MM.yyyy.
        /// </summary>
        /// <param name="datum">Datum (str nebo int) pro kteryz ma byt generovan objekt DateTime.</param>
        /// <param name="def">Defaultni pocatecni nastaveni DateTime objektu.</param>
        /// <returns>Vyparsovany cas.</returns>
        public static DateTime PDateTime(Object datum, DateTime def)
        {
            if (datum == null) return def;//neda se uz nic delat
            DateTime tmp = def;
            // The first attempt uses the current culture's own date rules.
            if (!DateTime.TryParse(datum.ToString(), out tmp))//regular parse DateTime
            {
                tmp = def;//nepodarilo se, takze nastavuji defaultni hodnotu

                // The fallback format is tried on every failure; date_recognized only records
                // that it has succeeded once.
                //ale mam jeste ladsi zachranu, ktera muze pomoci
                System.Globalization.CultureInfo culture = new CultureInfo(CultureInfo.CurrentCulture.LCID);

                culture.DateTimeFormat.ShortDatePattern = dateTimeParseFormat;

                if (DateTime.TryParse(datum.ToString(), culture, System.Globalization.DateTimeStyles.None, out tmp))
                {
                    // Remembers the culture that succeeded so callers can reuse it.
                    DateTimeRecognized = culture;
                    date_recognized = true;
                }
                else
                {
                    tmp = def;//definitivni rozhodnuti
                }
            }
            return tmp;
        }

        /// <summary>
        /// Null-safe konvernze: object to string.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string PString(Object obj)
        {
            if (obj == null) return string.Empty;
            // DBNull from data sources is treated like null and gives an empty string.
            if (obj == System.DBNull.Value) return string.Empty;
            return obj.ToString();
        }

        /// <summary>
        /// Null-safe konvernze: object to string.
        /// </summary>
        /// <param name="obj">konvernovany objekt</param>
        /// <param name="defaulVal">defaultni navratova hodnota</param>
        /// <returns>Konvernovany string</returns>
        public static string PString(object obj, string defaulVal)
        {
            if (obj == null) return defaulVal;
            if (obj == System.DBNull.Value) return defaulVal;
            return obj.ToString();
        }


        /// <summary>
        /// Converts an enum from text to an enum type by using System.Enum.Parse function.
        /// </summary>
        /// <param name="enumType">Type of enum (e.g. typeof(myEnum))</param>
        /// <param name="enumText">Text which represents enum code.</param>
        /// <param name="defaultValue">Default value if conversion is an error.</param>
        /// <returns>Enum value.</returns>
        public static object PEnum(Type enumType, object enumText, object defaultValue = null)
        {
            object res = defaultValue;
            try
            {
                // Matching ignores case. Numeric text is accepted by Enum.Parse even when no
                // member has that value, so "5" gives the enum value 5. Empty or unknown text
                // returns defaultValue.
                res = Enum.Parse(enumType, PString(enumText), true);
            }
            catch { }
            return res;
        }

        /// <summary>
        /// Splits enumList (which must not be null) on the separator and parses each piece ignoring
        /// case. Pieces that fail are dropped rather than replaced, so "A,x,B" gives two values
        /// when x is not a member.
        /// </summary>
        public static object[] PEnumMulti(Type typeEnum, string enumList, string defaultValue = null, char enumSeparator = ',')
        {
            List<object> result = new List<object>();

            string[] items = enumList.Split(enumSeparator);

            object sett = null;
            foreach (string itemEnum in items)
            {
                sett = defaultValue;
                try
                {
                    sett = Enum.Parse(typeEnum, itemEnum, true);
                }
                catch
                {
                    sett = null;
                }

                if (sett != null) result.Add(sett);
            }


            return result.ToArray();
        }

        public static string GetSafeFloat(double f)
        {
            // Produces "." as the decimal mark whatever the culture, for example 1.5 printed as
            // "1,5" becomes "1.5".
            return f.ToString().Replace(",", ".");
        }

        public static string GetSafeFloat(object doubleObject, double defaultValue = 0)
        {
            // Parses with PDouble's rules first, so unparsable input prints defaultValue.
            return PDouble(doubleObject, defaultValue).ToString().Replace(",", ".");
        }

        /// <summary>
        /// Cita textove znaky ze zadaneho textoveho retezce a na prvni ne-cislo konci a vraci vysledek funkce PInt
        /// </summary>
        /// <param name="text">vstupni textovy retezec</param>
        /// <param name="with_float">true - vcetne floating point cisla, jinak jen int</param>
        /// <param name="defVal">defaultni navratova hodnota</param>
        /// <returns>Konvernovane cislo</returns>
        public static float GetNumberFromStr(string text, bool with_float, float defVal)
        {
            // Collects the first run that starts at a digit or "-", followed by digits. When
            // with_float is set, one "," or "." is also allowed. Collection stops at the next
            // other character. For example, "abc -12,5kg" gives "-12,5", and "v2.3.4" gives "2.3".
            // Without with_float, "12.5" gives "12". A "-" can only begin the run. Null or empty
            // text returns defVal.
            if (string.IsNullOrEmpty(text)) return defVal;
            StringBuilder sb = new StringBuilder();

            float res = 0;
            bool found = false;
            char c = ' ';
            bool fp = false;

            for (int i = 0; i < text.Length; i++)
            {
                c = text[i];
                if (!found)
                {
                    if (char.IsDigit(c) || c == '-')
                    {//zacatek cislice
                        found = true;
                    }
                }
                else
                {
                    bool stop = false;
                    if (!char.IsDigit(c)) stop = true;//znak neni cislice

                    if (with_float && fp == false)
                    {
                        if (c == MY_FP || c == OTHER_FP)
                        {
                            fp = true;//nastaveni floating point
                            stop = false;
                        }
                    }
                    if (stop)
                    {
                        found = false;///znak neni cislice
                        break;
                    }
                }

                if (found)
                {
                    sb.Append(text[i]);
                }
            }

            if (with_float)
            {
                // The StringBuilder is passed as an object, and its ToString text is what gets
                // parsed.
                res = PFloat( sb, defVal);
            }
            else
            {
                // defVal is truncated to int here, so 2.9 becomes a default of 2.
                res = PInt( sb, (int)defVal);
            }
            return res;


        }

        private const char MY_FP = ',';
        private const char OTHER_FP = '.';

        /// <summary>
        /// Konvernzi z ArrayListu do int[] int v C#.
        /// </summary>
        /// <param name="items_col">vstupni ArrayList</param>
        /// <param name="defaultValues">hodnota, ktera se bude nastavovat mistu nevalidnich hodnot z items_col</param>
        /// <returns>int pole</returns>
        public static int[] GetIntsFrom(System.Collections.ArrayList items_col, int defaultValues = 0)
        {
            // A null list gives an empty array. Items that do not parse become defaultValues in
            // place, so the length always matches the list.
            if (items_col == null) return new int[0];
            int[] array = new int[items_col.Count];
            for (int i = 0; i < items_col.Count; i++)
            {
                array[i] = NLConvs.PInt(items_col[i], defaultValues);
            }
            return array;
        }

        /// <summary>
        /// convert from unsigned int to hexa string number
        /// </summary>
        /// <param name="cislo">cislo pro konverzi</param>
        /// <returns>hexa cislo</returns>
        public static string ToHexaNumber(uint cislo)
        {
            return cislo.ToString("X");
        }

        /// <summary>
        /// convert from unsigned int to hexa string number
        /// </summary>
        /// <param name="cislo">cislo pro konverzi</param>
        /// <returns>hexa cislo</returns>
        public static string ToHexaNumber(int cislo)
        {
            // Negative values print in two's complement: -1 gives "FFFFFFFF".
            return cislo.ToString("X");
        }

        /// <summary>
        /// Konverford:hexa to int.
        /// </summary>
        /// <param name="hexa">Hexa string.</param>
        /// <returns>Konvertovany int.</returns>
        public static int ToIntFromHexa(string hexa)
        {
            if (hexa == null) return 0;
            // Throws on text that is not hexadecimal. "FF" gives 255, and "FFFFFFFF" gives -1.
            return Convert.ToInt32(hexa, 16);
        }

        /// <summary>
        /// Konverzni metoda z pole do bytu do pole Base64 bytu.
        /// </summary>
        /// <param name="data">binarni data, ktera je treba zakodovat do retezce Base64</param>
        /// <returns>kodovane retezec do Base64</returns>
        public static byte[] BytesToBase64(byte[] data)
        {
            if (data == null) return new byte[0];

            // Convert the byte array (of binary numbers) into a BASE64 string
            char[] chars = new char[4 * (int)System.Math.Ceiling((double)data.Length / 3)];
            Convert.ToBase64CharArray(data, 0, data.Length, chars, 0);

            // Convert the BASE64 string into an ASCII encoded ByteArray
            System.Text.Encoding ascii = System.Text.Encoding.ASCII;
            return ascii.GetBytes(chars);
        }

        /// <summary>
        /// Konverzni metoda z Base64 bytu do pole bytu,
        /// </summary>
        /// <param name="dataBase64">Base64 zakodovana data.</param>
        /// <returns>Dekodovane binarni pole dat.</returns>
        public static byte[] BytesFromBase64(byte[] dataBase64)
        {
            if (dataBase64 == null) return new byte[0];

            // Convert the ASCII encoded and BASE64 String into Strings

            byte[] bin = Convert.FromBase64String(System.Text.Encoding.ASCII.GetString(dataBase64));

            return bin;
        }

        /// <summary>
        /// Konvernzni funkce: convertuje string bud na default kodovani textu a nebo na UTF8.
        /// </summary>
        /// <param name="text">Text v defaultnim nastaveni kodovani textu windows (ANSI), ktery chceme prevest na UTF8 nesting.</param>
        /// <returns>Yekonvertovany text.</returns>
        public static string ClipboardTextConversion(string text)
        {
            if (text == null) return string.Empty;
            Encoding ascii = Encoding.Default; //Get Encodings

            Encoding utf8 = Encoding.UTF8;

            // Encodes with the system ANSI code page and then reads those bytes back as UTF-8.
            // Text that is already correct can change as a result.
            byte[] ansiBytes = ascii.GetBytes(text); //Convert one code's bytes to another's

            //Convert an UTF8 byte array back to a string:
            return utf8.GetString(ansiBytes);
        }
    }
}
