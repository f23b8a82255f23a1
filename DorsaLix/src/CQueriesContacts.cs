/*
 * Updates contact documents in the MongoDB collection of CContact, reached through the
 * CDatabaseMongo wrapper given to the constructor. Each public method builds a query and an update
 * document, runs them on the collection, and returns a CResult. Failures do not propagate: an
 * unsuccessful status or a caught exception sets ErrorMessage, and exceptions are also logged. The
 * bulk setters pass UpdateFlags.Multi so they change every matching contact. The per-contact
 * Customs and Presences methods first check whether the array or element exists, then either push
 * a new element or edit the existing one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Driver;
using MongoDB.Driver.Builders;
using DorsaLix;
using TWS_Logger;
using TWS_Constants;
using System.Xml.Serialization;
using System.IO;
using System.ServiceProcess;
using System.Linq.Expressions;

namespace DorsaLix
{
 public class CQueriesContacts
 {
  /// <summary>
  /// Shared database wrapper; each method fetches the CContact collection from it on every call.
  /// </summary>
  private CDatabaseMongo _databaseMongo;
  public CQueriesContacts(CDatabaseMongo databaseMongo)
  {
   _databaseMongo = databaseMongo;
  }
  /// <summary>
  /// UpdateFlags.Multi applies the change to every contact in the directory, not only the first
  /// match. A GUID that matches nothing updates no documents, which MongoDB does not treat as an
  /// error.
  /// </summary>
  public CResult SetContactsPriority(String guidDirectory, Int32 newPriority)
  {
   CResult result = new CResult();
   try
   {
    var contacts = _databaseMongo.getCollection<CContact>();
    // DirectoryInfos is the contact's single embedded CDirectoryInfos document, matched by a dotted
    // path.
    QueryDocument query = new QueryDocument("DirectoryInfos.DirectoryGuid",guidDirectory);
    UpdateDocument update = new UpdateDocument("$set",new BsonDocument("DirectoryInfos.Priority",newPriority));
    SafeModeResult status = contacts.Update(query,update,UpdateFlags.Multi);
    if(!status.Ok)
    { result.ErrorMessage = status.ErrorMessage; }
   }
   catch(Exception ex)
   { CLogger.Error(ex); result.ErrorMessage = ex.Message; }
   return result;
  }
  /// <summary>
  /// Moves every contact whose DirectoryInfos.DirectoryGuid equals oldGuidDirectory over to
  /// newGuidDirectory.
  /// </summary>
  public CResult SetContactsDirectoryGuid(String oldGuidDirectory, String newGuidDirectory)
  {
   CResult result = new CResult();
   try
   {
    var contacts = _databaseMongo.getCollection<CContact>();
    QueryDocument query = new QueryDocument("DirectoryInfos.DirectoryGuid",oldGuidDirectory);
    UpdateDocument update = new UpdateDocument("$set",new BsonDocument("DirectoryInfos.DirectoryGuid",newGuidDirectory));
    SafeModeResult status = contacts.Update(query,update,UpdateFlags.Multi);
    if(!status.Ok)
    { result.ErrorMessage = status.ErrorMessage; }
   }
   catch(Exception ex)
   { CLogger.Error(ex); result.ErrorMessage = ex.Message; }
   return result;
  }
  public CResult SetAllContactsOffline()
  {
   CResult result = new CResult();
   try
   {
    var contacts = _databaseMongo.getCollection<CContact>();
    QueryDocument query = new QueryDocument("Presences.Type",(Int32)EPresenceType.User);
    // The positional $ names the first Presences element that matched Type == User, so only that
    // entry in each contact becomes OFFLINE. Other presence entries keep their StatusBusy.
    UpdateDocument update = new UpdateDocument("$set",new BsonDocument("Presences.$.StatusBusy","OFFLINE"));
    SafeModeResult status = contacts.Update(query,update,UpdateFlags.Multi);
    if(!status.Ok)
    { result.ErrorMessage = status.ErrorMessage; }
   }
   catch(Exception ex)
   { CLogger.Error(ex); result.ErrorMessage = ex.Message; }
   return result;
  }
  public CResult SetEnableUsersByDomain(String guidDomain, Boolean enable)
  {
   CResult result = new CResult();
   try
   {
    var contacts = _databaseMongo.getCollection<CContact>();
    // Filtering on UserInfos.Enabled == !enable limits the write to users whose flag actually
    // changes. For example, enable=true selects only the disabled users of the domain. The IsUser
    // filter leaves out non-user contacts.
    QueryDocument query = new QueryDocument {{"IsUser",true},{"DomainGuid",guidDomain},{"UserInfos.Enabled",!enable}};
    UpdateDocument update = new UpdateDocument("$set",new BsonDocument("UserInfos.Enabled",enable));
    SafeModeResult status = contacts.Update(query,update,UpdateFlags.Multi);
    if(!status.Ok)
    { result.ErrorMessage = status.ErrorMessage; }
   }
   catch(Exception ex)
   { CLogger.Error(ex); result.ErrorMessage = ex.Message; }
   return result;
  }
  /// <summary>
  /// Each element is turned into a nested document of its own type; a null element throws.
  /// </summary>
  public static BsonArray ToBsonDocumentArray(IEnumerable list)
  {
   BsonArray ar = new BsonArray();
   foreach(Object o in list)
   {
    ar.Add(o.ToBsonDocument(o.GetType()));
   }
   return ar;
  }
  /// <summary>
  /// MongoDB rejects a $push onto a null field. So the push path runs only when Customs is present
  /// and not null. Otherwise the contact is loaded, given a new list and saved whole.
  /// </summary>
  public CResult SetCustom(String guidUser, CContactInfo custom)
  {
   CResult result = new CResult();
   try
   {
    var contacts = _databaseMongo.getCollection<CContact>();
    QueryComplete query = Query.EQ("_id",guidUser);
    QueryConditionList queryCustoms = Query.NE("Customs",BsonNull.Value);
    QueryComplete andQuery = Query.And(query,queryCustoms);
    if(contacts.FindOne(andQuery) != null)
    {
     UpdateBuilder push = Update.Push("Customs",custom.ToBsonDocument());
     // The update filters by _id alone and has no Multi flag, so at most one document receives the
     // pushed element.
     SafeModeResult status = contacts.Update(query,push);
     if(!status.Ok)
     { throw new Exception(status.Response.ToString()); }
    }
    else
    {
     // If no contact has this GUID, FirstOrDefault yields null and the next line throws. The catch
     // below turns that into an ErrorMessage.
     CContact contact = _databaseMongo.Queryable<CContact>().FirstOrDefault(u => (u.Customs == null) && (u.Guid == guidUser));
     contact.Customs = new List<CContactInfo>();
     contact.Customs.Add(custom);
     _databaseMongo.Save<CContact>(contact);
    }
   }
   catch(Exception ex)
   { result.ErrorMessage = ex.Message; CLogger.Error(ex); }
   return result;
  }
  /// <summary>
  /// Works on the contact's presence entry whose Type equals presenceInfo.Type. A missing entry is
  /// pushed. An existing entry is overwritten field by field. With delete=true, every entry of that
  /// Type is pulled.
  /// </summary>
  public CResult SetPresenceContact(String guidUser, CPresenceInfo presenceInfo, Boolean delete = false)
  {
   CResult result = new CResult();
   try
   {
    SafeModeResult status;
    var contacts = _databaseMongo.getCollection<CContact>();
    QueryComplete query = Query.EQ("_id",guidUser);
    QueryComplete queryPres = Query.EQ("Presences.Type",(Int32)presenceInfo.Type);
    QueryComplete andQuery = Query.And(query,queryPres);
    // With delete=true this branch is skipped even when no entry exists; the pull then matches
    // nothing.
    if((contacts.FindOne(andQuery) == null) && !delete)
    {
     CContact contact = contacts.FindOne(query);
     // A null Presences array would make the push fail, so an empty list is saved first. The log
     // line shows the username, or an empty string when there is none.
     if((contact != null) && (contact.Presences == null))
     {
      contact.Presences = new List<CPresenceInfo>(0);
      SafeModeResult resultfix = contacts.Save(contact);
      CLogger.Info("New save done={0} - contact={1}",resultfix.Ok.ToString(),((contact.UserInfos != null) && !String.IsNullOrEmpty(contact.UserInfos.Username)) ? contact.UserInfos.Username : "");
     }
     UpdateBuilder push = Update.Push("Presences",presenceInfo.ToBsonDocument());
     status = contacts.Update(query,push);
    }
    else
    {
     UpdateBuilder ub = null;
     if(delete)
     { ub = Update.Pull("Presences",Query.EQ("Type",(Int32)presenceInfo.Type)); }
     else
     {
      // The positional $ refers to the Presences element matched by the Type condition in
      // andQuery. Type itself is never rewritten. Strings pass through bsonStringCreate, so blank
      // values are stored as null.
      ub = Update.Set("Presences.$.Status",this.bsonStringCreate(presenceInfo.Status)).Set("Presences.$.StatusBusy",this.bsonStringCreate(presenceInfo.StatusBusy)).Set("Presences.$.LastStatusBusy",this.bsonStringCreate(presenceInfo.LastStatusBusy)).Set("Presences.$.Summary",this.bsonStringCreate(presenceInfo.Summary)).Set("Presences.$.LastSummary",this.bsonStringCreate(presenceInfo.LastSummary)).Set("Presences.$.Start",BsonDateTime.Create(presenceInfo.Start)).Set("Presences.$.End",BsonDateTime.Create(presenceInfo.End)).Set("Presences.$.IsPrivate",BsonBoolean.Create(presenceInfo.IsPrivate)).Set("Presences.$.UserPresenceGuid",this.bsonStringCreate(presenceInfo.UserPresenceGuid)).Set("Presences.$.LastUserPresenceGuid",this.bsonStringCreate(presenceInfo.LastUserPresenceGuid));
     }
     status = contacts.Update(andQuery,ub);
    }
    if(!status.Ok)
    { result.ErrorMessage = status.ErrorMessage; }
   }
   catch(Exception ex)
   { CLogger.Error(ex); result.ErrorMessage = ex.Message; }
   return result;
  }
  /// <summary>
  /// Maps null, empty and whitespace-only strings to BSON null. For example, "  " is stored as null
  /// rather than as two spaces.
  /// </summary>
  private BsonValue bsonStringCreate(String value)
  {
   if(String.IsNullOrWhiteSpace(value))
   { return BsonNull.Value; }
   return BsonString.Create(value);
  }
 }
}
