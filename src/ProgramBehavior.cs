using System;
using System.Data;

namespace altaTec
{
	/// <summary>
	/// 工作流节点程序行为管理类
	/// </summary>
	public class ProgramBehavior
	{
		private DataManager dataManager;
		/// <summary>
		/// 构造
		/// </summary>
		/// <param name="dataManager">当前程序数据库管理器</param>
		public ProgramBehavior(DataManager dataManager)
		{
			this.dataManager = dataManager;
		}

		/// <summary>
		/// 另存为
		/// </summary>
		/// <param name="programId">当前程序编号</param>
		/// <param name="sourRecordId">源记录编号</param>
		/// <param name="destRecordId">目的记录编号</param>
		public void SaveAs(string programId, string sourRecordId, string destRecordId)
		{
			// Copies each linked detail program's rows from the source record onto the destination
			// record, with a new primary key per copied row. Sub-programs are listed under the menu id;
			// as with glcxid below (a menu id read as a program id), menu and program ids are taken as equal.
			ProgramManager pm = new ProgramManager(dataManager, programId, programId);
			DataTable dtSubPrograms = pm.Subprograms;
			DataTable dt = null;

			string t_wjzd, t_cxid, t_gltj; //外键字段、程序编号、关联条件
			string strSql;
			string allTableName = "";
			string editTableName;

			// Rows whose glcxid is empty are skipped, so they add no table name to allTableName.
			for(int i=0;i<dtSubPrograms.Rows.Count;i++)
			{
				t_cxid = dtSubPrograms.Rows[i]["glcxid"].ToString();
				bool isSelect = true;
                if (t_cxid != "")
                {
					string strXml = dtSubPrograms.Rows[i]["xml"].ToString();
                    t_gltj = dtSubPrograms.Rows[i]["gltj"].ToString();
                    t_wjzd = StringHelper.GetXmlValue(strXml, "外键");

					ProgramManager subPm = new ProgramManager(dataManager, t_cxid);
					editTableName = subPm.EditTableName;
					strSql = "select * from " + editTableName + " where " + t_wjzd + "=?";
					if(t_gltj != "")
					{
						// The condition is added only when it names the detail table. Otherwise,
						// if an earlier row has already copied this table, the copy is skipped.
						if(t_gltj.IndexOf(editTableName) != -1)
                        {
							strSql += " and " + t_gltj;
                        }
						else if(allTableName.IndexOf(editTableName) != -1)
						{
                            isSelect = false;
						}
					}
					allTableName += editTableName;
					// The query still runs and keys are still reassigned when isSelect is false.
					// Only the Append is left out.
					dt = dataManager.ExecuteTable(strSql, new object[]{sourRecordId});
					for (int j = 0; j < dt.Rows.Count; j++)
					{
						// Each copy gets a fresh key so it does not clash with the source row it
						// came from.
						dt.Rows[j][subPm.PrimaryKey] = dataManager.GetNewID();
						dt.Rows[j][t_wjzd] = destRecordId;
					}
					if(isSelect)
					{
						dataManager.Operator.Append(dt, editTableName);
					}
				}
			}
		}
	}
}
