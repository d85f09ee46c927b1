/*
 * Defines the requests of the "DATAOPERATION" command group, where each nested class supplies the
 * sub-commands passed to the base request. Customer fixes its first sub-command to "CUSTOMER" and
 * takes the other two. Its nested classes then fix the search kind as Alpha, Organisation,
 * CustomerID or Street. Only Alpha changes how the message is built: it normalises Reference
 * before creating the header.
 */
using System;
using System.Text.RegularExpressions;

using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;

namespace Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests
{
    public class Dataoperation : ServerCommunicationRequest
    {
        public Dataoperation(string aCommand1, string aCommand2, string aCommand3)
            : base("DATAOPERATION", aCommand1, aCommand2, aCommand3)
        {
        }

        public class Query : Dataoperation
        {
            public Query()
                : base("QUERY", "", "")
            {
            }
        }

        public class QuerySchema : Dataoperation
        {
            public QuerySchema()
                : base("QUERY", "", "SCHEMA")
            {
            }
        }

        /// <summary>
        /// The first sub-command is always "CUSTOMER". The nested classes below pass the second one
        /// and leave the third empty.
        /// </summary>
        public class Customer : Dataoperation
        {
            public Customer(string aCommand2, string aCommand3)
                : base("CUSTOMER", aCommand2, aCommand3)
            {
            }

            public class Alpha : Customer
            {
                public Alpha()
                    : base("ALPHA", "")
                {
                }

                /// <summary>
                /// Reference is overwritten in place. It is uppercased and then has every space
                /// character removed, so "ab c d" becomes "ABCD". Tabs and other whitespace stay.
                /// The header is then built from the normalised Reference and JobID.
                /// </summary>
                public override ConnectMessage CreateMessage()
                {
                    Reference = Reference.ToUpper();
                    Reference = Regex.Replace(Reference, " ", "");

                    return CreateMessageHeader(Reference, JobID);
                }
            }

            public class Organisation : Customer
            {
                public Organisation()
                    : base("ORGANISATION", "")
                {
                }
            }

            public class CustomerID : Customer
            {
                public CustomerID()
                    : base("CUSTOMERID", "")
                {
                }
            }

            public class Street : Customer
            {
                public Street()
                    : base("STREET", "")
                {
                }
            }
        }
    }
}
