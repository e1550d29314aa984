/*
 * Checks three helpers that need no database. BindMarkers of eDbOperator turns each unquoted ?
 * into a numbered @p parameter. DataManager.IsNumber tells numbers from text. PageIdManager builds
 * an id with GetID from user, menu and instance, and Init on a new manager reads it back.
 */
using altaTec;
using Xunit;

namespace altaTec.Tests
{
    public class DataLayerTests
    {
        [Fact]
        public void MarkersAreBoundInOrderOutsideQuotedText()
        {
            var op = new altaTec.Data.eDbOperator(null, "", altaTec.Data.eDatabaseTypes.SqlServer);
            Assert.Equal("select * from t where a=@p0 and b='x?y' and c=@p1", op.BindMarkers("select * from t where a=? and b='x?y' and c=?", new object[] { 1, 2 }));
            // With an empty value array the statement comes back unchanged, its unquoted marker
            // included.
            Assert.Equal("select 'a?' where x=?", op.BindMarkers("select 'a?' where x=?", new object[0]));
        }

        [Fact]
        public void IsNumberTellsNumbersFromText()
        {
            Assert.True(DataManager.IsNumber("-1.5"));
            Assert.False(DataManager.IsNumber("t1"));
        }

        [Fact]
        public void PageIdRoundTrips()
        {
            var pim = new PageIdManager();
            string id = pim.GetID("7", "100", "a b&c");
            var back = new PageIdManager();
            back.Init(id);
            Assert.Equal("7", back.UserID);
            Assert.Equal("100", back.MenuID);
            Assert.Equal("a b&c", back.InstID);
            Assert.Equal("100.a b&c", back.Key);
        }
    }
}
