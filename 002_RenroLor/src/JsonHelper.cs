/*
 * Wraps JSON text from web responses in a string-keyed dictionary and reads typed values from it.
 * JsonHelper.Parse deserializes with JavaScriptSerializer and copies the top-level object into a
 * JsonDictionary. It turns any response carrying an "errCode" key into a JsonException, while
 * TryParse reports the same failures as false. JsonParser then pulls single fields, or runs a
 * second deserialization on fields whose value is itself JSON text.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Web.Script.Serialization;

namespace RenroLor
{
    public class JsonDictionary : System.Collections.Generic.Dictionary<string, Object>
    {
        public JsonDictionary() : this(
                new System.Collections.Generic.Dictionary<string, Object>())
        {
        }

        /// <summary>
        /// Copies the given entries into a new dictionary; a null argument makes the base
        /// Dictionary constructor throw ArgumentNullException, which is what happens in Parse when
        /// the top-level JSON is not an object.
        /// </summary>
        public JsonDictionary(System.Collections.Generic.IDictionary<string, Object> that)
            : base(that){}
    }

    public class JsonParser
    {
        public static string ParsePEMFromGetCertificate(JsonDictionary jsonDict)
        {
            return ParseElement(jsonDict, "pem");
        }

        public static string ParseEmailFromGetCertificate(JsonDictionary jsonDict)
        {
            return ParseElement(jsonDict, "email");
        }

        /// <summary>
        /// Keys match by ordinal, case-sensitive Equals; a missing key yields null, while a present
        /// value that is not a string makes the cast throw InvalidCastException.
        /// </summary>
        public static string ParseElement(JsonDictionary jsonDict, string element)
        {
            return (from kvp in jsonDict where kvp.Key.Equals(element) select (string)kvp.Value).FirstOrDefault();
        }

        /// <summary>
        /// A missing key yields 0, so a missing field and a stored 0 look the same; the unboxing
        /// cast needs a boxed int, and any other numeric type throws InvalidCastException.
        /// </summary>
        public static int ParseIntElement(JsonDictionary jsonDict, string element)
        {
            return (from kvp in jsonDict where kvp.Key.Equals(element) select (int) kvp.Value).FirstOrDefault();
        }

        public static Crl[] ParseCrl(JsonDictionary jsonDict)
        {
            // The "crl" value must be a string holding JSON text, not an already parsed array,
            // because it is cast to string and deserialized a second time into Crl objects.
            var crlJsonStr = (string)jsonDict.Where(kvp => kvp.Key.Equals("crl")).Select(kvp => kvp.Value)
                .FirstOrDefault();
            var jsSerializer = new JavaScriptSerializer();
            var crlArray = jsSerializer.Deserialize<Crl[]>(crlJsonStr);
            return crlArray;
        }

        public static SubscriptionList ParseSubscription(JsonDictionary jsonDict)
        {
            // Same two-step read as ParseCrl, here for the "subscriptions" field, with the array
            // wrapped in a SubscriptionList.
            var crlJsonStr =
                (string)
                    jsonDict.Where(kvp => kvp.Key.Equals("subscriptions")).Select(kvp => kvp.Value)
                        .FirstOrDefault();
            var jsSerializer = new JavaScriptSerializer();
            var crlArray = jsSerializer.Deserialize<Subscription[]>(crlJsonStr);
            return new SubscriptionList(crlArray);
        }
    }

    public class JsonException : Exception
    {
        private readonly int errCode;

        private JsonException(int errCode, string message) : base(message)
        {
            this.errCode = errCode;
        }


        public int ErrCode
        {
            get { return errCode; }
        }

        /// <summary>
        /// The code stays 0 when "errCode" is absent or its text is not an integer, and the message
        /// stays empty when "errMsg" is absent.
        /// </summary>
        public static JsonException GetJsonException(JsonDictionary jsonDictionary)
        {
            String message = "";
            int code = 0;
            if (jsonDictionary.ContainsKey("errCode"))
            {
                int.TryParse(jsonDictionary["errCode"].ToString(), out code);
            }
            if (jsonDictionary.ContainsKey("errMsg"))
            {
                message = jsonDictionary["errMsg"].ToString();
            }

            return new JsonException(code, message);
        }


    }

    public class JsonHelper
    {
        /// <summary>
        /// Returns false, with jsonDictionary null, for every exception Parse throws, including
        /// empty input, non-object JSON and server error responses; the cause only reaches Debug
        /// output.
        /// </summary>
        public static bool TryParse(string content, out JsonDictionary jsonDictionary)
        {
            jsonDictionary = null;
            try
            {
                jsonDictionary = Parse(content);
                return true;
            }
            catch (Exception e)
            {
                Debug.WriteLine("Unable to deserialize object {0}, Exception: {1}", content, e);
            }
            return false;
        }

        public static JsonDictionary Parse(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                throw new ArgumentNullException("web content");
            }
            var jsSerializer = new JavaScriptSerializer
            {
                //Settar ao máximo permitido para evitar contêr
                //a serialização da resposta do servidor desde que 
                //o tamanho desta possa comprometer o normal comportamento
                //da aplicação
                MaxJsonLength = int.MaxValue - 3
            };
            var jsDictionary =
                new JsonDictionary(jsSerializer.DeserializeObject(content)
                    as
                    System.Collections.Generic.Dictionary<string, Object>);


            // A response holding an "errCode" key is treated as an error whatever its value, so
            // callers only ever receive dictionaries without that key.
            if (jsDictionary.ContainsKey("errCode"))
            {
                throw JsonException.GetJsonException(jsDictionary);
            }

            return jsDictionary;
        }
    }
}
