/*
 * Looks up customers on the server using one search text, read as a postcode, name, id or address,
 * and turns the XML reply into a list of CustomerProperty objects. The caller builds the object
 * with the search type, the text and a callback, then calls ServerLookUp. That call builds the
 * request, sends it at once and parses any reply into Customers. The callback's LookUpFinished
 * receives this instance whether the lookup succeeded, failed to send or threw, so the receiver
 * has to inspect Customers itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.Common;

namespace Aldator.Connect.JobLibrary.JobData
{
  public class CustomerLookUp
  {
    #region PRIVATES
    /// <summary>
    /// Stays unset until ConvertServerResponseToData runs, so it is still null after a failed send
    /// or an exception raised before parsing.
    /// </summary>
    private List<CustomerProperty> m_customers;
    private string m_searchText;
    private CustomerLookUpType m_lookUpType;
    private ICustomerLookUpCallback m_callBack;
    #endregion

    #region PUBLIC
    public List<CustomerProperty> Customers { get { return m_customers; } private set { m_customers = value; } }
    public string SearchText { get { return m_searchText; } private set { m_searchText = value; } }
    public CustomerLookUpType LookUpType { get { return m_lookUpType; } private set { m_lookUpType = value; } }
    public ICustomerLookUpCallback CallBack { get { return m_callBack; } private set { m_callBack = value; } }
    #endregion

    /// <summary>
    /// Only stores the inputs; no server traffic happens until ServerLookUp is called.
    /// </summary>
    public CustomerLookUp(CustomerLookUpType lookUpType, string searchText, ICustomerLookUpCallback callBack)
    {
      SearchText = searchText;
      LookUpType = lookUpType;
      CallBack = callBack;
    }

    /// <summary>
    /// Runs synchronously on the calling thread and reports problems through message boxes and
    /// alerts rather than by throwing to the caller.
    /// </summary>
    public void ServerLookUp()
    {
      try
      {
        Processing.Setup(3);
        Processing.Update("Querying server");
        // An unrecognised LookUpType makes GetMessageToSendToServer throw here, and the catch
        // below turns that into a message and an alert.
        ServerResponseData serverReply = BaseHttpFuncs.SendConnectDocumentNow(GetMessageToSendToServer());
        if (!serverReply.WasMessageSentSuccessfully())
        {
          MessageBox.Show("Unable to query customers on the server due to a " + serverReply.GetProblemDescription() + " problem", "Query Failed");
          // Returning here still runs the finally block, so the progress display closes and the
          // callback fires with Customers unset.
          return;
        }
        ConnectMessage replyMessage = serverReply.GetConnectReplyMatchingSentCommandList();
        ConvertServerResponseToData(replyMessage);
      }
      catch (Exception error)
      {
        MessageBox.Show("There was a problem looking up the data from the server", "Problem");
        AlertHandler.SendAlert(6164,"A problem occurred when looking up a customer on the server (Android)", error, 3);
        return;
      }
      finally
      {
        Processing.Complete();
        // Sits in finally so the caller is notified on every exit path, including the early return
        // and the catch.
        CallBack.LookUpFinished(this);
      }
    }

    /// <summary>
    /// Maps each lookup type to its request class, and each request carries the search text as
    /// Reference: postcode uses Alpha, name uses Organisation, id uses CustomerID and address uses
    /// Street.
    /// </summary>
    private ConnectMessage GetMessageToSendToServer()
    {
      ConnectMessage message;
      switch (LookUpType)
      {
        case (CustomerLookUpType.postcode):
          message = (new Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Dataoperation.Customer.Alpha() { Reference = SearchText }).CreateMessage();
          break;
        case (CustomerLookUpType.name):
          message = (new Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Dataoperation.Customer.Organisation() { Reference = SearchText }).CreateMessage();
          break;
        case (CustomerLookUpType.id):
          message = (new Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Dataoperation.Customer.CustomerID() { Reference = SearchText }).CreateMessage();
          break;
        case (CustomerLookUpType.address):
          message = (new Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Dataoperation.Customer.Street() { Reference = SearchText }).CreateMessage();
          break;
        default:
          throw new ArgumentException("Unrecognised CustomerLookUpType enum of [" + LookUpType.ToString() + "]");
      }
      return message;
    }

    /// <summary>
    /// Always replaces Customers with a new list, so a null reply gives an empty list rather than
    /// stale results. Each "customer" node becomes one CustomerProperty marked Active, and its
    /// child elements are copied into fields of the same name.
    /// </summary>
    private void ConvertServerResponseToData(ConnectMessage serverReply)
    {
      Customers = new List<CustomerProperty>();
      if (serverReply != null)
      {
        CustomerProperty c;
        foreach (XmlNode customerNode in XMLFuncs.FindNodes("customer", serverReply.CData.XMLData))
	      {
		      c = new CustomerProperty();
          c.Active = true;
          // Added before its fields are filled, which works because the list holds the same object
          // that the loop goes on to populate.
          Customers.Add(c);
          foreach (XmlNode node in customerNode.ChildNodes)
		      {
            // Lower-casing lets element names match in any case, so "PostCode" still fills
            // Postcode. Unknown elements fall to default and are ignored.
            switch (node.Name.ToLower())
		        {
              case "customer":
                continue;
              case "customerid":
                c.CustomerID = node.InnerText;
                continue;
              case "initials":
                c.Initials = node.InnerText;
                continue;
              case "surname":
                c.Surname = node.InnerText;
                continue;
              case "letters":
                c.Letters = node.InnerText;
                continue;
              case "organisation":
                c.Organisation = node.InnerText;
                continue;
              case "property":
                c.Property = node.InnerText;
                continue;
              case "street":
                c.Street = node.InnerText;
                continue;
              case "locality":
                c.Locality = node.InnerText;
                continue;
              case "town":
                c.Town = node.InnerText;
                continue;
              case "county":
                c.County = node.InnerText;
                continue;
              case "postcode":
                c.Postcode = node.InnerText;
                continue;
              case "telephone":
                c.Telephone = node.InnerText;
                continue;
              case "worktelephone":
                c.WorkTelephone = node.InnerText;
                continue;
              case "mobile":
                c.Mobile = node.InnerText;
                continue;
              case "fax":
                c.Fax = node.InnerText;
                continue;
              case "email":
                c.Email = node.InnerText;
                continue;
              case "gps": 
                // Unlike the other fields, GPS is loaded from the whole element rather than from
                // its inner text.
                c.GPS.LoadXML(node);
                continue;
              default:
                continue;
            }
          }
	      }
      }
    }
  }
}
