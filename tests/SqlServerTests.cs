using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Beldavia.Data;
using SqlServerStandIn;
using Xunit;

namespace Beldavia.Tests
{
	/// <summary>The SQL Server jobs, run against the stand-in in stubs/SqlServer.</summary>
	public class SqlServerTests : IDisposable
	{
		private const string Password = "pw";
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "beldavia-sqlserver-" + Guid.NewGuid().ToString("N"));
		private readonly TdsServer _server;
		private readonly string _address;

		public SqlServerTests()
		{
			_server = new TdsServer(0, _folder, Password);
			_server.Start();
			_address = "127.0.0.1," + _server.Port;
		}

		public void Dispose()
		{
			SqlConnection.ClearAllPools();
			_server.Stop();
			Directory.Delete(_folder, true);
		}

		private string ConnectionString(string database)
		{
			return MicrosoftSqlServerUtil.CreateConnectionString(_address, database, "sa", Password, false);
		}

		[Fact]
		public void BuildsConnectionStringsAndFindsDatabases()
		{
			Assert.Equal("Server=srv;Database=db;UID=u;password=p;", MicrosoftSqlServerUtil.CreateConnectionString("srv", "db", "u", "p", false));
			Assert.EndsWith(";Integrated Security=SSPI;", MicrosoftSqlServerUtil.CreateConnectionString("srv", "db", "u", "p", true));
			Assert.True(MicrosoftSqlServerUtil.DatabaseExists(_address, "master", "sa", Password, false));
			Assert.False(MicrosoftSqlServerUtil.DatabaseExists(_address, "never", "sa", Password, false));
			Assert.False(MicrosoftSqlServerUtil.DatabaseExists(_address, "master", "sa", "wrong", false));
		}
	
		[Fact]
		public void CreatesADatabaseWithItsLogin()
		{
			MicrosoftSqlServerUtil.CreateDatabase(_address, "shop", "sa", "shopuser", Password, false);
			Assert.Equal(new[] { "master", "shop" }, MicrosoftSqlServerUtil.GetDatabases(_address, "sa", Password, false));
			Assert.Contains("shopuser", MicrosoftSqlServerUtil.GetUsers(_address, "sa", Password, false));
			Assert.True(MicrosoftSqlServerUtil.DatabaseExists(_address, "shop", "shopuser", Password, false));
			ApplicationException again = Assert.Throws<ApplicationException>(() => MicrosoftSqlServerUtil.CreateDatabase(_address, "shop", "sa", "shopuser", Password, false));
			Assert.StartsWith("Error creating the database (shop)", again.Message);
		}
	}
}
