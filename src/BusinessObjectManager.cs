/*
 * Maps a business object id to its metadata row in COM_DXB (menu id, primary key field, value and
 * description fields, table and description) and uses it to turn stored values or keys into
 * descriptions or program key values. The metadata is loaded lazily: each getter calls GetObject
 * while its cached field is null, and GetObject fills all of them from one row. The GetDescription
 * methods query the business database of the object's menu through a new InstanceManager, so they
 * need programInstance, which only the first constructor or the ProgramInstance setter supplies.
 * The program key lookups run on the system data manager instead.
 */
using System;
using System.Data;

namespace altaTec
{
	/// <summary>
	/// 业务对象管理类
	/// </summary>
	public class BusinessObjectManager
	{
		/// <summary>
		/// Left null by both DataManager constructors; the GetDescription methods read its Context,
		/// so it must be set before calling them.
		/// </summary>
		private InstanceManager programInstance;
		private DataManager systemDataManager;
		/// <summary>
		/// Key of the COM_DXB row; setting ObjectID later does not clear fields already loaded,
		/// because getters reload only while their own field (or menuId) is null.
		/// </summary>
		private string objectId;
		private string menuId;
		private string primaryKeyField;
		private string descriptionField;
		private string valueField;
		private string tableName;
		private string description;

		/// <summary>
		/// 构造
		/// </summary>
		/// <param name="programInstance">程序实例管理器</param>
		/// <param name="objectId">业务对象编号</param>
		public BusinessObjectManager(InstanceManager programInstance , string objectId)
		{
			this.programInstance = programInstance;
			this.systemDataManager = programInstance.SystemDataManager;
			this.objectId = objectId;
		}

		/// <summary>
		/// 构造
		/// </summary>
		/// <param name="systemDataManager">系统数据管理器</param>
		/// <param name="objectId">业务对象编号</param>
		public BusinessObjectManager(DataManager systemDataManager , string objectId)
		{
			this.systemDataManager = systemDataManager;
			this.objectId = objectId;
		}

		/// <summary>
		/// 构造
		/// </summary>
		/// <param name="systemDataManager">系统数据管理器</param>
		public BusinessObjectManager(DataManager systemDataManager)
		{
			this.systemDataManager = systemDataManager;
		}

		/// <summary>
		/// 程序实例管理器
		/// </summary>
		public InstanceManager ProgramInstance
		{
			set
			{
				this.programInstance = value;
			}
		}

		/// <summary>
		/// 菜单编号
		/// </summary>
		public string MenuID
		{
			get
			{
				// A load here also fills every other cached field from the same row.
				if(menuId==null)
				{
					this.GetObject();
				}
				return menuId;
			}
			set
			{
				menuId=value;
			}
		}

		/// <summary>
		/// 获取主键字段
		/// </summary>
		public string PrimaryKeyField
		{
			get
			{
				// Loads when MenuID is unset (or reset to null) or this field has not been read yet,
				// so setting MenuID first does not leave it null.
				if(menuId==null || primaryKeyField==null)
				{
					this.GetObject();
				}
				return primaryKeyField;
			}
		}

		/// <summary>
		/// 获取描述
		/// </summary>
		public string Description
		{
			get
			{
				if(menuId==null || description==null)
				{
					this.GetObject();
				}
				return description;
			}
		}

		/// <summary>
		/// 描述字段
		/// </summary>
		public string DescriptionField
		{
			get
			{
				// This getter checks only its own field, not menuId, so it loads after MenuID has
				// been set but does not reload when MenuID is reset to null.
				if(descriptionField==null)
				{
					this.GetObject();
				}
				return descriptionField;
			}
		}

		/// <summary>
		/// 获取值字段
		/// </summary>
		public string ValueField
		{
			get
			{
				if(menuId==null || valueField==null)
				{
					this.GetObject();
				}
				return valueField;
			}
		}

		/// <summary>
		/// 获取表名
		/// </summary>
		public string TableName
		{
			get
			{
				if(menuId==null || tableName==null)
				{
					this.GetObject();
				}
				return tableName;
			}
		}

		/// <summary>
		/// 获取指定字段的描述
		/// 当对象值类似"值,值,值,……"时，可以进行自动聚合转换，返回"描述,描述,描述,……"
		/// </summary>
		/// <param name="objectValue"></param>
		/// <returns></returns>
		public string GetDescription(string objectValue)
		{
			// Empty input returns "" without loading metadata or touching the database.
			string strResult = "";
			if(objectValue!="")
			{
				string strSql;
				DataTable dt;
				InstanceManager programInstance = new InstanceManager(this.programInstance.Context ,this.programInstance.SystemDataManager , this.MenuID);
				// Without a comma the value is looked up once; when the description and value
				// fields are the same column, the value is its own description and no query runs.
				if(objectValue.IndexOf(",")==-1)
				{
					if(this.DescriptionField==this.ValueField)
					{
						strResult = objectValue;
					}
					else
					{
						// this.tableName is read directly; it is filled because the
						// DescriptionField getter in the condition above has already loaded the
						// metadata.
						strSql = "select " + this.DescriptionField + " from " + this.tableName + " where " + this.ValueField + "=?" ;
						dt = programInstance.BusinessDbOperator.ExecuteTable(strSql , CommandType.Text , new object[]{objectValue});
						if(dt.Rows.Count!=0)
						{
							// Only the first matching row's first column is used; no match leaves
							// the result "".
							strResult = dt.Rows[0][0].ToString();
						}
					}
				}
				else
				{
					// Example: "1,2,3" where 2 has no row gives ",A,C" after the loop, cut to
					// "A,C" below; unmatched parts are dropped, so the output can hold fewer items
					// than the input.
					string[] values = objectValue.Split(',');
					for(int i=0 ; i<values.Length ; i++)
					{
						if(this.DescriptionField==this.ValueField)
						{
							strResult += "," + values[i];
						}
						else
						{
							strSql = "select " + this.DescriptionField + " from " + this.tableName + " where " + this.ValueField + "=?" ;
							dt = programInstance.BusinessDbOperator.ExecuteTable(strSql , CommandType.Text , new object[]{values[i]});
							if(dt.Rows.Count!=0)
							{
								strResult += "," + dt.Rows[0][0].ToString();
							}
						}
					}
					// If nothing matched, the result stays "" and the leading-comma cut is
					// skipped.
					if(strResult!="")
					{
						strResult = strResult.Substring(1);
					}
				}
			}
			return strResult;
		}

		/// <summary>
		/// 获取指定字段的描述
		/// </summary>
		/// <param name="objectPk">主键</param>
		/// <returns></returns>
		public string GetDescription2(string objectPk)
		{
			string strResult = "";
			try
			{
				if (objectPk != "")
				{
					string strSql;
					DataTable dt;
					InstanceManager programInstance = new InstanceManager(this.programInstance.Context, this.programInstance.SystemDataManager, this.MenuID);
					if (objectPk.IndexOf(",") == -1)
					{
						// A single key, and each part in the comma branch below, is matched on
						// PrimaryKeyField.
						strSql = "select " + this.DescriptionField + " from " + this.tableName + " where " + this.PrimaryKeyField + "=?";
						dt = programInstance.BusinessDbOperator.ExecuteTable(strSql, CommandType.Text, new object[] { objectPk });
						if (dt.Rows.Count != 0)
						{
							strResult = dt.Rows[0][0].ToString();
						}
					}
					else
					{
						string[] values = objectPk.Split(',');
						for (int i = 0; i < values.Length; i++)
						{
							// In the comma branch, when description and key fields coincide, parts
							// are returned as given without a query, unlike the single-key branch,
							// which always queries.
							if (this.DescriptionField == this.PrimaryKeyField)
							{
								strResult += "," + values[i];
							}
							else
							{
								strSql = "select " + this.DescriptionField + " from " + this.tableName + " where " + this.PrimaryKeyField + "=?";
								dt = programInstance.BusinessDbOperator.ExecuteTable(strSql, CommandType.Text, new object[] { values[i] });
								if (dt.Rows.Count != 0)
								{
									strResult += "," + dt.Rows[0][0].ToString();
								}
							}
						}
						if (strResult != "")
						{
							strResult = strResult.Substring(1);
						}
					}
				}
			}
			catch(Exception ex)
			{
				// Any failure in the lookup, including GetObject's not-found error, surfaces as a
				// new Exception carrying objectId, DescriptionField and the inner message.
				throw new Exception("获取对象[" + this.objectId + "]描述(" + this.DescriptionField + ")错误" + "定义错误：" + ex.Message);
			}
			return strResult;
		}

		/// <summary>
		/// 获取值描述，此方法用于动态聚合的后台处理，方法getDescription方法存在判断“,”必须去除
		/// </summary>
		/// <param name="objectValue"></param>
		/// <returns></returns>
		public string GetDescription1(string objectValue)
		{
			string strResult = "";
			if (objectValue != "")
			{
				string strSql;
				DataTable dt;
				InstanceManager programInstance = new InstanceManager(this.programInstance.Context, this.programInstance.SystemDataManager, this.MenuID);
				// The whole string is one value here, commas included, so "1,2" is looked up as a
				// single value rather than split.
				if (this.DescriptionField == this.ValueField)
				{
					strResult = objectValue;
				}
				else
				{
					strSql = "select " + this.DescriptionField + " from " + this.tableName + " where " + this.ValueField + "=?";
					dt = programInstance.BusinessDbOperator.ExecuteTable(strSql, CommandType.Text, new object[] { objectValue });
					if (dt.Rows.Count != 0)
					{
						strResult = dt.Rows[0][0].ToString();
					}
				}
			}
			return strResult;
		}

        /// <summary>
        /// 对象ID
        /// </summary>
        public string ObjectID
        {
            set { this.objectId = value; }
        }

		private void GetObject()
		{
			// Columns are read by position: 0 menu id, 1 primary key field, 2 description field, 3
			// table name, 4 description, 5 value field; reordering the select list changes these
			// mappings.
			DataTable dt = this.systemDataManager.ExecuteTable("select cxid,zjzd,mszd,fwb,ms,qzzd from COM_DXB where id=?" , new object[]{this.objectId});
			if(dt.Rows.Count!=0)
			{
				// A MenuID set by the caller is kept.
				this.menuId = this.menuId ?? dt.Rows[0][0].ToString();
				this.primaryKeyField = dt.Rows[0][1].ToString();
				this.descriptionField = dt.Rows[0][2].ToString();
				this.tableName = dt.Rows[0][3].ToString();
				this.description = dt.Rows[0][4].ToString();
				this.valueField = dt.Rows[0][5].ToString();
			}
			else
			{
				// An unknown objectId throws, so every lazy getter can throw on its first read.
				throw new Exception("未找到对象！(objectid=" + this.objectId + ")");
			}
		}

		/// <summary>
		/// 根据业务对象主键值，获取当前业务对象对应的程序的主键值
		/// </summary>
		/// <param name="objectKeyValue"></param>
		/// <returns></returns>
		public string GetProgramPrimaryKeyValue(string objectKeyValue)
		{
			string strResult = objectKeyValue;
			// The program's "GJZD" property names its primary key column, read from the program
			// registered under this object's MenuID.
			ProgramManager pm=new ProgramManager(this.MenuID,systemDataManager);
			string strGJZD=pm.Properties["GJZD"].ToString();

			// When the program key is the object's own key column, the input is already the
			// answer; otherwise it is fetched from the object's table, and the input comes back
			// unchanged if no row matches. Example: GJZD "id", PrimaryKeyField "code", input "A1"
			// returns the id of the row whose code is A1.
			if (strGJZD != this.PrimaryKeyField)
			{
				DataTable dtResult = this.systemDataManager.ExecuteTable("select " + strGJZD + " from " + this.TableName + " where " + this.PrimaryKeyField + "=?", new object[]{objectKeyValue});
				if (dtResult.Rows.Count != 0) strResult = dtResult.Rows[0][0].ToString();
			}

			return strResult;
		}

		/// <summary>
		/// 根据业务对象主键值，获取当前业务对象对应的程序的主键值
		/// </summary>
		/// <param name="objectValue">业务对象值</param>
		/// <returns></returns>
		public string GetProgramPrimaryKeyValueByObjectValue(string objectValue)
		{
			string strResult = objectValue;
			ProgramManager pm = new ProgramManager(this.MenuID, systemDataManager);
			string strGJZD = pm.Properties["GJZD"].ToString();

			// Same steps as GetProgramPrimaryKeyValue, but the row is matched on ValueField
			// instead of the primary key field.
			if (strGJZD != this.ValueField)
			{
				DataTable dtResult = this.systemDataManager.ExecuteTable("select " + strGJZD + " from " + this.TableName + " where " + this.ValueField + "=?", new object[]{objectValue});
				if (dtResult.Rows.Count != 0) strResult = dtResult.Rows[0][0].ToString();
			}

			return strResult;
		}
	}
}
