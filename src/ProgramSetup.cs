/*
 * Plain settings objects: the program options hold edit settings (two input columns by default),
 * optional group and statistic column lists, and a row-edit flag.
 */
namespace altaTec
{
    public class ProgramJson
    {
        public ProgramJsonEdit edit = new ProgramJsonEdit();
        public GroupStat groupStat;
        public bool rowEdit;        //是否行编辑
    }
    public class ProgramJsonEdit
    {
        public int columns = 2;     //录入模块栅栏
    }
    public class GroupStat
    {
        public string[] groupColumns;     //分组列
        public string[] statColumns;     //统计列
    }
}
