/*
 * Gives the application one shared set of web service clients for the configured server, over HTTP
 * on port 8000. The first read of Instance builds the manager under a lock, and the constructor
 * creates the six clients in a fixed order with Rules last. If building fails, the error is logged
 * and Rules stays null, so the next read builds a new manager.
 */
using System;
using System.ServiceModel;
using System.Windows;
using TWS_Constants;
using TWS_Logger;
using TWS_Models.WebManager.WebServices;

namespace TWS_Models.WebManager
{
	public class CWebServicesManager
	{
		#region Private & Static

		/// <summary>
		/// Null until Instance is first read. The setter replaces it without taking the lock.
		/// </summary>
		private static CWebServicesManager _instance = null;
		private static object locker = new object();

		#endregion

		public CToolkitWebSvc ToolKit;
		public CUserWebSvc User;
		public CUserAuthWebSvc UserAuth;
		public CDirectoryWebSvc Directory;
		public CAdminWebSvc Admin;
		public CRulesWebSvc Rules;

		#region Setters & Getters

		public static CWebServicesManager Instance
		{
			get
			{
				lock( locker ) //VERY IMPORTANT TO RETURN THE SAME INSTANCE WHEN MANY THREADS ARE SIMULTANEOUSLY CREATED
				{
					// Rules is made last: a manager without it is one whose constructor failed, and it
					// is made again rather than kept.
					if ( _instance == null || _instance.Rules == null )
					{
						_instance = new CWebServicesManager();
					}
					return _instance;
				}
			}
			set
			{
				_instance = value;
			}
		}

		#endregion Setters & Getters

		#region constructor

		/// <summary>
		/// Exceptions are logged by message only and not rethrown. A manager built directly with
		/// new can therefore have some clients left null.
		/// </summary>
		public CWebServicesManager()
		{
			try
			{
				CLogger.Info( "serverName : " + CDataUtils.ServerName );
				setWebService( WEBSERVICES_CONNECTION_TYPE.WC_HTTP,CDataUtils.ServerName,8000 );
			}
			catch ( Exception e )
			{
				CLogger.Error( e.Message );
			}
		}

		/// <summary>
		/// The order matters because the Instance getter treats a non-null Rules as proof that
		/// every earlier client was created.
		/// </summary>
		private void setWebService( WEBSERVICES_CONNECTION_TYPE connectionType,string servername,int port )
		{
			CLogger.Info("setWebService User");
			User = new CUserWebSvc( connectionType,servername,port );
			CLogger.Info("setWebService UserAuth");
			UserAuth = new CUserAuthWebSvc( connectionType,servername,port );
			CLogger.Info("setWebService ToolKit");
			ToolKit = new CToolkitWebSvc( connectionType,servername,port );
			CLogger.Info("setWebService Directory");
			Directory = new CDirectoryWebSvc( connectionType,servername,port );
			CLogger.Info("setWebService Admin");
			Admin = new CAdminWebSvc( connectionType,servername,port );
			CLogger.Info("setWebService Rules");
			Rules = new CRulesWebSvc( connectionType,servername,port );
			CLogger.Info("setWebService End");
		}
		#endregion constructor

		#region CreateBasicHttpBinding
		/// <summary>
		/// This binding keeps BasicHttpBinding's default quotas, such as a 65536-byte largest
		/// received message. It differs from the unlimited bindings in HttpBinding.
		/// </summary>
		public static BasicHttpBinding CreateBasicHttpBinding()
		{
			BasicHttpBinding lBasicHttpBinding = new BasicHttpBinding();
			lBasicHttpBinding.Security.Mode = BasicHttpSecurityMode.None;

			return lBasicHttpBinding;
		}
		#endregion
	}
}
