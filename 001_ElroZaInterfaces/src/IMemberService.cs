/*
 * Contract for a member store keyed by nickname: create, fetch with a password check, update
 * ticket and level, reset the password, delete, test existence, and list users a page at a time
 * filtered by a keyword.
 */
using System.Collections.Specialized;

namespace ElroZa.Interfaces
{
	//会员信息接口定义
	public interface IMemberService
	{
		void CreateUser(string nick,string pass,int ticket,int level);
		//nick,pass是输入信息
		//ticket,level是会员的Tk及级别
		bool GetUser(string nick,string pass,out bool passcorrect,out int ticket,out int level);
		void UpdateUser(string nick,int ticket,int level);
		void ResetPass(string nick,string pass);
		void DeleteUser(string nick);
		bool UserExists(string nick);//nick是会员昵称，返回true/false
		StringCollection GetUsers(int pagenum,int pagesize,string keyword);
	}
}
