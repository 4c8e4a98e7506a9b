/*
 * Contract for controlling an engine service: its running and reset state, adding, deleting and
 * listing rooms, network, directory, logging and registration settings, notices, per-id redirects
 * and licence activation.
 */
using System;
using System.Collections;

namespace ElroZa.Interfaces
{
	public interface IController
	{
		#region About Service
		bool ResetRequired
		{
			get;
		}
		bool EngineRunning
		{
			get;
		}
		void Reset();
		void Stop();
		#endregion

		#region About Rooms
		/// <summary>
		/// Takes the same values as the Room constructor except the user count.
		/// </summary>
		void AddRoom(int id,string dispName,int extID,bool isclosed);
		void DeleteRoom(int id);
		#endregion

		#region About Properties
		int ListeningPort{get;set;}
		string ListeningIP{get;set;}
		string RootDir{get;set;}
		string LogDir{get;set;}
		int MaxClients{get;set;}
		/// <summary>
		/// Get-only, unlike MaxClients, so callers can read it but not set it.
		/// </summary>
		int MaxClientsSupported{get;}
		int LogFilter{get;set;}
		string RegStrictly{get;set;}
		string RegPrivately{get;set;}
		string RegPublicly{get;set;}

		/// <summary>
		/// The ArrayList is untyped, so this contract does not fix its element type.
		/// </summary>
		ArrayList GetRooms();
		bool KeepingAlive{get;set;}
		bool CacheEnabled{get;set;}
		void SendNotice(int roomid,bool sendasalert,string content);
		string GetRedirect(int id);
		void SetRedirect(int id,string url);
		#endregion

		#region About License
		string FamilyName{get;}
		string ProductSn{get;}
		Version EngineVersion{get;}
		bool ActivateEngine(string sn);
		bool Activated{get;}
		#endregion
	}
}
