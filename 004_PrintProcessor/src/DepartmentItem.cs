/*
 * Holds one department entry: its group, department and department-user ids, plus a display name
 * joined from the group and department names.
 */
using log4net;
using System.Windows.Forms;

namespace PrintProcessor
{
	class DepartmentItem
	{
		#region Members
		public string group_id;
		public string department_user_id;
		public string department_id;
		#endregion

		public DepartmentItem(string groupID, string groupName, string deptName, string deptID, string deptUserID)
		{
			group_id = groupID;
			// For example, group "A" and department "B" give the name "A - B".
			name = groupName +" - "+  deptName;
			department_user_id = deptUserID;
			department_id = deptID;
		}	

		#region Properties
		public string name
		{
			get;
			set;
		}
		#endregion
	}

}
