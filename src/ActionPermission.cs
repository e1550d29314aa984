/*
 * Four action flags, each true by default, so every action starts allowed.
 */
namespace altaTec
{
    //动作许可类
    public class ActionPermission
    {
        public bool Addnew = true;
        public bool Delete = true;
        public bool Update = true;
        public bool Query = true;
    }
}
