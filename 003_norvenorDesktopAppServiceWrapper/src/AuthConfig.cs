/*
 * Holds the authentication settings deserialized from the auth root element.
 */
using System;
using System.Xml.Serialization;

namespace norvenor.DesktopApp.ServiceWrapper
{
    public class AuthConfig
    {
        public static String ROOT_ELEMENT = "auth";
        
        [XmlElement(ElementName = "baseUrl")]
        public String BASE_URL { get; set; }

        [XmlElement(ElementName = "tokenUrl")]
        public String TOKEN_URL { get; set; }

        [XmlElement(ElementName = "clientId")]
        public String CLIENT_ID { get; set; }

        public String URL
        {
            get
            {
                return BASE_URL + "/" + TOKEN_URL;
            }
        }
    }
}
