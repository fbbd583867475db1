/*
 * Keeps a page's list sort column, sort direction, sort data type and drop-down filter values
 * across requests, and renders the HTML that changes them. The constructor takes each setting from
 * the posted form first, then from the session, then from the given default, and writes the result
 * back to the session. createSortColumn and createFilterColumn emit fields whose names match the
 * keys the constructor reads, so posting the page back restores the choice. Every key shares the
 * ID prefix, so two instances in one session see the same state.
 */
using System;
using System.Collections;
using System.Text;
using System.Web;
using System.Web.UI;

namespace Beldavia.Xml
{

	/// <summary>
	/// Keeps sort and filter state for XSLT-rendered lists and renders sort and filter controls.
	/// </summary>
	public class XSLTUtil
	{
		/// <summary>
		/// Prefix for every form field and session key. Sort form keys append the name directly,
		/// while sort session keys insert an underscore ("sortBy" versus "_sortBy"); filter keys
		/// use "_filterColumn_" in both places.
		/// </summary>
		private const string ID = "WebControls.XSLTUtil_"; 
		/// <summary>
		/// Set by the first createBaseScript call, so the hidden fields and the submitSort function
		/// are written only once per instance.
		/// </summary>
		private bool scriptCreated = false;
		private Page page;
		
		public string SortBy
		{
			get{ return sortBy; } 
		}
		private string sortBy;

		public XSLTSortOrder SortOrder
		{
			get { return sortOrder;	} 
		}
		private XSLTSortOrder sortOrder;

		public XSLTSortDataType SortDataType
		{
			get { return sortDataType;	}
		}
		private XSLTSortDataType sortDataType;

		public bool IsAscending()
		{
			return SortOrder == XSLTSortOrder.Ascending;
		}

		public string getSortBy()
		{ 
			return SortBy;  
		}
		
		public string getSortDataType()
		{
			return XSLTSortDataTypeToString(SortDataType);
		}

		public string getSortOrder()
		{
			return XSLTSortOrderToString(SortOrder);
		}

		
		public XSLTUtil(Page page) : this(page, null)
		{
		}
		public XSLTUtil(Page page, string defaultSortBy) : this(page, defaultSortBy, XSLTSortOrder.Ascending)
		{
		}
		public XSLTUtil(Page page, string defaultSortBy, XSLTSortOrder defaultSortOrder) : this(page, defaultSortBy, defaultSortOrder, XSLTSortDataType.Text)
		{
		}

		private Hashtable filterColumns = new Hashtable();

		public XSLTUtil(Page page, string defaultSortBy, XSLTSortOrder defaultSortOrder, XSLTSortDataType defaultSortDataType)
		{
			this.page = page;

			// sortBy
			sortBy = page.Request[ID + "sortBy"];
			if(sortBy == null)
				sortBy = getSessionValueAsString(ID + "_sortBy");
			if(sortBy == null)
				sortBy = defaultSortBy;
			page.Session[ID + "_sortBy"] = sortBy;


			// sortOrder
			if(page.Request[ID + "sortOrder"] == null)
			{
				if(getSessionValueAsString(ID + "_sortOrder") != null)
					sortOrder = parseSortOrder(getSessionValueAsString(ID + "_sortOrder"));
				else
					sortOrder = defaultSortOrder;
			}
			else
				sortOrder = parseSortOrder(page.Request[ID + "sortOrder"]);

			page.Session[ID + "_sortOrder"] = XSLTSortOrderToString(sortOrder);


			// sortDataType
			if(page.Request[ID + "sortDataType"] == null)
			{
				if(getSessionValueAsString(ID + "_sortDataType") != null)
					sortDataType = parseSortDataType(getSessionValueAsString(ID + "_sortDataType"));
				else
					sortDataType = defaultSortDataType;
			}
			else
				sortDataType = parseSortDataType(page.Request[ID + "sortDataType"]);

			page.Session[ID + "_sortDataType"] = XSLTSortDataTypeToString(sortDataType);


			// filterColumns
			for(int i=1; page.Request[ID + "_filterColumnName_" + i] != null; i++)
			{
				setFilterColumnValue(page.Request[ID + "_filterColumnName_" + i], page.Request[ID + "_filterColumn_" + i]);
			}
		}

		
		public static XSLTSortOrder parseSortOrder(string sortOrder)
		{
			try
			{
				// Any value starting with "desc" in any case, such as "DESC" or "descending",
				// gives Descending. Null and everything else give Ascending.
				if(sortOrder != null && sortOrder.ToLower().IndexOf("desc") == 0)
					return XSLTSortOrder.Descending;
			}
			catch(Exception e) {}

			return XSLTSortOrder.Ascending;
		}

		public static string XSLTSortOrderToString(XSLTSortOrder so)
		{
			switch(so)
			{
				case XSLTSortOrder.Ascending:
					return "ascending";
				case XSLTSortOrder.Descending:
				default:
					return "descending";
			}
		}

		public static XSLTSortDataType parseSortDataType(string dataType)
		{
			try
			{
				// Only a case-insensitive match of the name "Number" gives Number; null and any
				// other string fall back to Text.
				if(StringUtil.EqualsIgnoreCase(dataType, XSLTSortDataType.Number.ToString()))
					return XSLTSortDataType.Number;
			}
			catch(Exception e) {}

			return XSLTSortDataType.Text;
		}

		public static string XSLTSortDataTypeToString(XSLTSortDataType dt)
		{
			return (""+dt).ToLower();
		}

		public static string StringMultipy(string str, int nr)
		{
			// Repeats str nr times, so ("ab", 3) gives "ababab" and an nr of zero gives an empty
			// string.
			StringBuilder sb = new StringBuilder(nr*str.Length);
			for(int i = 0; i < nr; i++)
			{
				sb.Append(str);
			}
			return sb.ToString();
		}


		public string ConvertSeconds(int seconds)
		{
			// Picks the largest unit reached and truncates. For example, 90000 seconds is 1500
			// min, then 25 h, then 1 day, giving "1 day". A month counts as 30 days and a year as
			// 365, and the year test sits inside the month branch.
			if(seconds >= 60)
			{
				int minutes = seconds/60;
				if(minutes >= 60)
				{
					int hours = minutes/60;
					if(hours >= 24)
					{
						int days = hours/24;
						if(days >= 30)
						{
							int months = days/30;
							if(days >= 365)
							{
								int years = days/365;
								return years + " year" + (years>1 ? "s" : "");
							}
							return months + " month" + (months > 1 ? "s" : "");
						}
						return days + " day" + (days > 1 ? "s" : "");
					}
					return hours + " h";
				}
				return minutes + " min";
			}
			return seconds + " sec";
		}

		public string PrintDate(Object date)
		{
			// Null and DBNull print "NULL" and a DateTime prints its short date. Any other value
			// is parsed from its text, and "not parsed" is returned when parsing throws.
			if(date == null || DBNull.Value.Equals(date))
				return "NULL";
			else if(date is DateTime)
				return ((DateTime) date).ToShortDateString();
			else
			{
				string notParsed = "not parsed";
				try
				{
					DateTime d = DateTime.Parse(date.ToString());
					return d.ToShortDateString();
				}
				catch(Exception e) { }
				return notParsed;
			}			
		}

		public string test(string test)
		{
			return test;
		}

		private string createBaseScript()
		{
			if(scriptCreated)
				return "";
			scriptCreated = true;

			// The hidden fields carry the current state, so a post back not started by submitSort
			// still resends it. The order field holds the enum name, such as "Descending", which
			// parseSortOrder still reads. submitSort fills these fields and submits the page's
			// first form.
			return "<input type='hidden' name='" + ID + "sortBy' value='" +page.Server.HtmlEncode(SortBy)+ "'>" +
				"<input type='hidden' name='" + ID + "sortOrder' value='" +SortOrder+ "'>" +
				"<input type='hidden' name='" + ID + "sortDataType' value='" +SortDataType+ "'>" +
				"<script language='JScript'>\n" +
				"function submitSort(by, order, dt) {\n" +
				"    var form = document.forms[0];\n" +
				"    form['" + ID + "sortBy'].value=by;\n" +
				"    form['" + ID + "sortOrder'].value=order;\n" +
				"    form['" + ID + "sortDataType'].value=dt;\n" +
				"    form.submit();\n" +
				"}\n" +
				"</script>";
		}

		public string createSortColumn(string name, string sortByName)
		{
			return createSortColumn(name, sortByName, null);
		}

		public string createSortColumn(string name, string sortByName, string dataType)
		{
			string block = createBaseScript();

			// A click on the column already sorted ascending asks for descending; any other click
			// asks for ascending. With SortBy "name" ascending, the link posts "descending" and
			// the label gets " ^". When it is descending, the link posts "ascending" and the label
			// shows " v".
			bool sortBySame = sortByName.Equals(SortBy);
			bool goDesc = sortBySame && IsAscending();
			XSLTSortDataType sdt = parseSortDataType(dataType);

			return block +
				"<span style='Cursor: hand;' alt='Click to sort by " + page.Server.HtmlEncode(name) + "'" +
				" onClick='JScript:submitSort(\"" + sortByName + "\",\"" + 
				(goDesc ? "descending" : "ascending") + "\",\"" + XSLTSortDataTypeToString(sdt) + "\");'>" +
				page.Server.HtmlEncode(name) + 
				(sortBySame ? (goDesc ? " ^" : " v") : "") +
				"</span>";
		}

		private int nrOfFilterColumns = 0;

		public string createFilterColumn(string name, string options)
		{
			string block;
			// Numbers each drop-down's name and value fields from 1, matching the sequence the
			// constructor reads back on the next request.
			nrOfFilterColumns++;

			block = "<input type='hidden' name='" + ID + "_filterColumnName_" + nrOfFilterColumns + "' value='" + 
					page.Server.HtmlEncode(name) + "'>\n";

			block += "<select style='font-size:8pt' name='" + ID + "_filterColumn_" + 
				nrOfFilterColumns + "' onChange='this.form.submit();'>\n";
			// Options alternate label and value, as in "All|*|Open|1". A trailing label without a
			// value is skipped by the i+1 bound.
			string[] opts = options.Split('|');
			string value = getFilterColumnValue(name);

			for(int i=0 ; i+1 < opts.Length; i+=2)
			{
				// The first option equal to the stored value is selected, and the value is then
				// cleared so later duplicates stay unselected. With no stored value, the first
				// option is selected and saved as the filter's value, so getFilterColumnValue
				// returns it afterwards.
				bool selected = false;
				if(value != null)
				{
					if(value.Equals(opts[i+1]))
					{
						selected = true;
						value = null;
					}
				} 
				else if(i == 0)
				{
					setFilterColumnValue(name, opts[i+1]);
					selected = true;
				}
				block += "<option value='" + page.Server.HtmlEncode(opts[i+1]) + "'" + 
					(selected ? " SELECTED" : "") + ">" + 
					page.Server.HtmlEncode(opts[i]) + "</option>\n";
			}
			block += "</select>\n";

			return block;
		}

		public string getFilterColumnValue(string name)
		{
			// A value set during this request wins over the session entry written by an earlier
			// request.
			object val = filterColumns[name];
			if(val == null)
				val = page.Session[ID + "_filterColumn_" + name];

			if(val != null)
				return val.ToString();
			return null;
		}

		private void setFilterColumnValue(string name, string value)
		{
			if(filterColumns.ContainsKey(name))
				filterColumns[name] = value;
			else
				filterColumns.Add(name, value);

			page.Session[ID + "_filterColumn_" + name] = value;
		}

		private string getSessionValueAsString(string name)
		{
			object o = page.Session[name];
			if(o == null)
				return null;
			return o.ToString();
		}
	}
}
