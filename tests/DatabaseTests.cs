using System.Data;
using Xunit;

namespace altaTec.Tests
{
    [Collection("db")]
    public class DatabaseTests
    {
        [Fact]
        public void ProgramOfAMenuIsReadFromTheDatabase()
        {
            var instance = new InstanceManager(TestHost.Context(), new DataManager(), "100");
            Assert.Equal("YW_TEST", instance.Program.ListTableName.ToUpper());
            Assert.NotEqual(0, instance.Program.EditElements.Rows.Count);
        }
    }
}
