/*
 * Runs ListPage inside a hosted ASP.NET application to check that XSLTUtil reads sort and filter
 * fields from a posted form and keeps them in session state. The test writes a site folder with a
 * bin copy of the needed assemblies and a web.config that maps list.page to ListPage, then creates
 * a WebHost in the application's domain. PostRequest supplies the form body and the session cookie
 * and records any Set-Cookie reply. WebHost carries that cookie into the next Post, so the second
 * request sees the state saved by the first.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using System.Web.UI;
using Beldavia.Xml;
using Xunit;

namespace Beldavia.Tests
{
	/// <summary>A page of a list whose sort and filter state XSLTUtil keeps.</summary>
	public class ListPage : Page, IRequiresSessionState
	{
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// The page writes a line of sort state, the sort header, the filter selector, and a
			// line of filter value and helper results, all of which the test matches.
			XSLTUtil util = new XSLTUtil(this, "id");
			Response.Write(util.SortBy + "|" + util.getSortOrder() + "|" + util.IsAscending() + "\n");
			Response.Write(util.createSortColumn("Name", "name") + "\n");
			Response.Write(util.createFilterColumn("state", "All|*|Open|1") + "\n");
			Response.Write(util.getFilterColumnValue("state") + "|" + XSLTUtil.StringMultipy("ab", 3) + "|" + util.ConvertSeconds(90000));
		}
	}

	/// <summary>A request posted to the hosted application, with its session cookie.</summary>
	public class PostRequest : SimpleWorkerRequest
	{
		private readonly byte[] _body;
		private readonly string _cookie;
		public string SetCookie;

		public PostRequest(string page, string body, string cookie, TextWriter output)
			: base(page, null, output)
		{
			_body = Encoding.ASCII.GetBytes(body);
			_cookie = cookie;
		}

		public override string GetHttpVerbName() { return "POST"; }

		public override string GetKnownRequestHeader(int index)
		{
			// Content type and length make ASP.NET parse the preloaded body as form fields; the
			// cookie header sends back the cookie captured from the previous reply.
			if (index == HeaderContentType)
				return "application/x-www-form-urlencoded";
			if (index == HeaderContentLength)
				return _body.Length.ToString();
			if (index == HeaderCookie)
				return _cookie;
			return base.GetKnownRequestHeader(index);
		}

		public override byte[] GetPreloadedEntityBody() { return _body; }
		public override bool IsEntireEntityBodyIsPreloaded() { return true; }

		public override void SendUnknownResponseHeader(string name, string value)
		{
			// Only the name=value part before the first ; is kept for sending back.
			if (name == "Set-Cookie")
				SetCookie = value.Split(';')[0];
			base.SendUnknownResponseHeader(name, value);
		}

		public override void SendKnownResponseHeader(int index, string value)
		{
			// Set-Cookie can arrive through either response-header method, so both capture it.
			if (index == HeaderSetCookie)
				SetCookie = value.Split(';')[0];
			base.SendKnownResponseHeader(index, value);
		}
	}

	/// <summary>Runs requests inside the ASP.NET application domain.</summary>
	public class WebHost : MarshalByRefObject
	{
		private string _cookie;

		/// <summary>
		/// Must be called on the instance that ApplicationHost created, so that HttpRuntime runs in
		/// the application's domain.
		/// </summary>
		public string Post(string page, string body)
		{
			StringWriter output = new StringWriter();
			PostRequest request = new PostRequest(page, body, _cookie, output);
			HttpRuntime.ProcessRequest(request);
			if (request.SetCookie != null)
				_cookie = request.SetCookie;
			return output.ToString();
		}
	}

	public class WebListTests
	{
		[Fact]
		public void XsltUtilKeepsTheListStateOfASession()
		{
			string site = Path.Combine(Path.GetTempPath(), "beldavia-web-" + Guid.NewGuid().ToString("N"));
			string bin = Path.Combine(site, "bin");
			Directory.CreateDirectory(bin);
			// ApplicationHost loads WebHost from the site's bin folder, so the test and library
			// assemblies are copied there.
			foreach (Type type in new[] { typeof(WebHost), typeof(XSLTUtil) })
				File.Copy(type.Assembly.Location, Path.Combine(bin, Path.GetFileName(type.Assembly.Location)));
			File.WriteAllText(Path.Combine(site, "web.config"),
				"<configuration><system.web><sessionState mode='InProc' cookieless='false'/>" +
				"<httpHandlers><add verb='*' path='list.page' type='Beldavia.Tests.ListPage, Beldavia.Tests'/></httpHandlers>" +
				"</system.web></configuration>");

			WebHost host = (WebHost)ApplicationHost.CreateApplicationHost(typeof(WebHost), "/", site);
			string first = host.Post("list.page", "WebControls.XSLTUtil_sortBy=name&WebControls.XSLTUtil_sortOrder=DESC");
			// The posted DESC order reads back as descending, with IsAscending false.
			Assert.StartsWith("name|descending|False\n", first);
			// The header of the column currently sorted descending offers ascending as the next
			// order.
			Assert.Contains("submitSort(\"name\",\"ascending\",\"text\");'>Name v</span>", first);
			Assert.Contains("name='WebControls.XSLTUtil_sortBy' value='name'", first);
			Assert.Contains("name='WebControls.XSLTUtil__filterColumnName_1' value='state'", first);
			Assert.Contains("<option value='*' SELECTED>All</option>", first);
			// 90000 seconds prints as 1 day, and ab repeated three times as ababab; with no filter
			// posted, the value is *.
			Assert.EndsWith("*|ababab|1 day", first);

			// This post sends no sort fields, yet the sort state from the first post remains; the
			// posted filter selects Open.
			string second = host.Post("list.page", "WebControls.XSLTUtil__filterColumnName_1=state&WebControls.XSLTUtil__filterColumn_1=1");
			Assert.StartsWith("name|descending|False", second);
			Assert.Contains("<option value='1' SELECTED>Open</option>", second);
		}
	}
}
