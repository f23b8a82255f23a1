/*
 * Holds the shared enumerations for call kinds, error codes and tab kinds, plus a check of whether
 * a string names an error code. Success is the only zero error code; every failure is negative,
 * with the codes from -100 onward spaced apart rather than running on consecutively.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using TWS_Logger;

namespace TWS_Models
{
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	public class CEnum
	{
		public enum ECallType
		{
			queue,
			incoming
		}

		[Flags]
		public enum EError
		{
			ok = 0,
			serverException = -1,
			serverNotRunning = -2,
			connectionNotFound = -3,
			deviceNotFound = -4,
			actionNotFound = -5,
			providerNotFound = -6,
			applicationNotFound = -7,
			telComNotFound = -8,
			pretelComNotFound = -9,
			voiceMailNumberNotFound = -10,
			licenceLimitOverflow = -11,
			twssrvLicenceLimitOverflow = -12,
			twscalLicenceLimitOverflow = -13,
			twsaltLicenceLimitOverflow = -14,
			twsphpLicenceLimitOverflow = -15,
			twsvipLicenceLimitOverflow = -16,
			twsmalLicenceLimitOverflow = -17,
			twsrecLicenceLimitOverflow = -18,
			twsvisLicenceLimitOverflow = -19,
			twstlkLicenceLimitOverflow = -20,
			cantStartMonitorDuringStarting = -21,
			deviceForbidden = -22,
			webServiceException = -23,
			providerResponseTimeout = -24,
			unauthorizedAction = -25,
			actionAlreadyStarted = -26,
			actionAlreadyDone = -27,
			timeout = -28,
			actionFailed = -29,
			tokenNotFound = -30,
			userProfilError = -31,


			methodNotImplemented = -100,
			smsConnectionToServerFailed = -150,
			smsSentFromServerFailed = -151,
			smsMessageTooLong = -152,
			fileNotFound = -200,
			nullException = -250,
			invalidParameter = -251,

			ruleActivationFailed = -501,
			callDisconnected = -1000,
			callDisconnectedCauseOfMediaDeviceDialog = -1001,
			voiceMediaException = -2000,
			fileConversionException = -2010
		}

		/// <summary>
		/// Enum.IsDefined matches the exact member name, case-sensitively, so "timeout" gives true
		/// and "Timeout" gives false. A null string makes it throw, and that exception is logged
		/// here and reported as false.
		/// </summary>
		public static bool Contains( string s )
		{
			try
			{
				return Enum.IsDefined( typeof ( CEnum.EError ),s );
			}
			catch ( Exception e )
			{
				CLogger.Error( e );
				return false;
			}
		}

		public enum ETabType
		{
			contact,
			search,
			relationCalls
		}
	}
}
