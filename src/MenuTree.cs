using System;
using System.Collections.Generic;

namespace altaTec
{
    /// <summary>
    /// 快捷菜单生成条件类
    /// </summary>
    public class MenuTreeCond
    {
        public String role;         //角色代码
        public String cond;         //菜单生成条件    
    }
    /// <summary>
    /// 快捷菜单类
    /// </summary>
    public class MenuTree
    {
        /// <summary>
        /// treeType selects which of the fields below apply; condtionType, primaryField,
        /// parentField and rootId are ignored when it is 2.
        /// </summary>
        public int treeType;                //菜单树类型 1 子菜单列表   2 显示级别  3 repeater

        //除显示级别外(2)以下字段有效
        public int condtionType;            //生成条件类型 1 无条件   2 存在条件关联字段   3 sql查询条件   4 角色条件
        public string primaryField;         //该菜单表主键字段
        public string parentField;          //父菜单主键字段
        public string rootId;               //根菜单子节点

        //异步树结点显示需要的属性
        public string rootDesc;             //根菜单描述

        //只有条件类型为1有效   也就是说可以只维护一张表来完成所有的菜单显示
        public string outField;             //取显示描述字段

        //以下2个字段为模糊菜单显示
        public string table;                //菜单表
        public string descField;            //菜单描述字段

        public int displayCount;             //默认根菜单显示几级

        public string mainUrl;              //网站导航栏中的菜单主页
        public string treeWidth;            //菜单树具体宽度 

        public int outType;                 //菜单输出类型
        /// <summary>
        /// Only read for condition type 4; each entry pairs a role code with the condition used for
        /// that role.
        /// </summary>
        public List<MenuTreeCond> condList; //4类型的角色列表
    }
}
