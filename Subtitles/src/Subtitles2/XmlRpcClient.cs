/*
 * Sends XML-RPC method calls over HTTP POST and turns the reply into .NET objects. CallAsync
 * builds the request body on a worker thread through BuildRequest, which serializes each parameter
 * recursively with WriteValue. It posts that body as text/xml with any extra Headers and passes
 * the response text to ParseResponse, where ParseValue maps each value to an int, bool, double,
 * string, object array or string-keyed dictionary. A null result means a failed HTTP status,
 * unparsable XML or a reply without methodResponse/params, while an unknown value type throws.
 * Logger is optional, and every logging call is skipped while it is null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Http;
using System.Xml;
using System.Xml.Linq;
using System.Globalization;
using System.Threading.Tasks;
using App.Logging;

namespace Subtitles2 {
	public class XmlRpcClient {
		readonly Uri serverUri;

		public XmlRpcClient (Uri uri)
		{
			serverUri = uri;
		}

		public XmlRpcClient (Uri uri, Dictionary<string, string> additionalHeaders) 
			: this (uri)
		{
			Headers = additionalHeaders;
		}
		public Dictionary<string, string> Headers { get; set; }
		public ILogSink Logger { get; set; }
		public Uri Host => serverUri;
		/// <summary>
		/// Passes null parameters, so BuildRequest writes no params element at all.
		/// </summary>
		public Task<object[]> CallAsync (string methodName)
		{
			return CallAsync (methodName, null);
		}

		/// <summary>
		/// Returns null after logging a warning with the status code and body when the HTTP status
		/// is not a success; otherwise returns ParseResponse's result, which can itself be null.
		/// </summary>
		public async Task<object[]> CallAsync (string methodName, IEnumerable parameters)
		{
			byte[] requestBytes = await BuildRequestAsync (methodName, parameters);
			Log ("sending XML-RPC request {0}", requestBytes);
			var client = new HttpClient ();

			if (Headers != null)
				foreach (var k in Headers)
					client.DefaultRequestHeaders.Add (k.Key, k.Value);
					
			var httpContent = new ByteArrayContent (requestBytes);
			httpContent.Headers.Add ("Content-Type", "text/xml");
			var requestResult = await client.PostAsync (serverUri, httpContent);			
			var content = await requestResult.Content.ReadAsStringAsync ();
			if (!requestResult.IsSuccessStatusCode) {
				if (Logger != null)
					Logger.Warning ("non-OK http response {0} from OpenSubtitles: {1}", (int)requestResult.StatusCode, content);
				return null;
			}
			return await ParseResponseAsync (content);
		}

		internal Task<byte[]> BuildRequestAsync (string methodName, IEnumerable parameters)
		{ 
			return Task.Run(()=>BuildRequest (methodName, parameters));
		}

		internal byte[] BuildRequest (string methodName, IEnumerable parameters) {

			var xml = new System.Text.StringBuilder ();
			xml.Append ("<?xml version=\"1.0\"?>");
			xml.Append ("<methodCall>\n");
			// The method name goes out unchanged, because MapXmlRpcNameToTypeName returns its
			// input as is.
			xml.AppendFormat ("<methodName>{0}</methodName>", MapXmlRpcNameToTypeName (methodName));
			// Null parameters leave out <params>, but an empty sequence still writes an empty
			// <params> element.
			if (parameters != null) {
				xml.Append ("<params>\n");
				foreach (var param in parameters) {
					xml.Append ("<param>\n");
					WriteValue (xml, param);
					xml.Append ("</param>\n");
				}
				xml.Append ("</params>\n");
			}
			xml.Append ("</methodCall>\n");
			return Encoding.UTF8.GetBytes (xml.ToString());
		}
		
		static string MapXmlRpcNameToTypeName (string xmlRpcName) {
			return xmlRpcName;
		}

		/// <summary>
		/// The order of the checks matters: string and IDictionary are both enumerable, so they
		/// must be matched before the generic IEnumerable branch. A type that matches no branch
		/// writes an empty &lt;value&gt;&lt;/value&gt;.
		/// </summary>
		internal void WriteValue (System.Text.StringBuilder xmlOut, object param) {
			xmlOut.Append ("<value>");

			var type = param.GetType ();
			if (type == typeof (int) || type == typeof (short)) {
				// For example, a short 7 becomes <value><i4>7</i4></value>.
				xmlOut.AppendFormat ("<i4>{0}</i4>", param);
			} else if (type == typeof (bool)) {
				xmlOut.AppendFormat ("<boolean>{0}</boolean>", ((bool)param) == false ? "0" : "1");
			} else if (type == typeof (string)) {
				// Escape turns markup characters into entities, so "a<b" is written as a&lt;b.
				xmlOut.AppendFormat ("<string>{0}</string>", System.Security.SecurityElement.Escape (MapXmlRpcNameToTypeName ((string)param)));
			} else if (type == typeof (float) || type == typeof (double)) {
			        // The invariant culture keeps 1.5 as "1.5" rather than "1,5" under cultures
			        // that use a comma as the decimal separator.
			        xmlOut.AppendFormat (CultureInfo.InvariantCulture, "<double>{0}</double>", param);
                        } else if (param is System.Collections.IDictionary) {
			       var dict = param as System.Collections.IDictionary;
                                xmlOut.Append("<struct>");
			       var keys = dict.Keys as IEnumerable<string>; // HACK: only string keys are supported
			       foreach (var key in keys) {
				       xmlOut.Append("<member>");
				       xmlOut.AppendFormat("<name>{0}</name>", MapXmlRpcNameToTypeName(key));
				       // The recursion lets nested structs and arrays serialize to any depth.
				       WriteValue(xmlOut, dict[key]);
				       xmlOut.Append("</member>");
			       }

			       xmlOut.Append("</struct>");
			} else if (param is System.Collections.IEnumerable) {
			       xmlOut.Append("<array><data>");
			       foreach (var obj in param as System.Collections.IEnumerable)
				       WriteValue(xmlOut, obj);
			       xmlOut.Append("</data></array>");
			}
			xmlOut.Append ("</value>");
		}

		internal Task<object[]> ParseResponseAsync (string xmlResponse) {
			return Task.Run(()=>ParseResponse (xmlResponse));
		}

		/// <summary>
		/// Returns one entry per &lt;param&gt;, in document order. XML that fails to parse is
		/// logged as an error and yields null.
		/// </summary>
		internal object[]  ParseResponse (string xmlResponse) {
			Log ("Parsing XML-RPC response: {0}", xmlResponse);

			XDocument xml;
			try {
				xml = XDocument.Parse(xmlResponse);
			} catch (XmlException e) {
				LogError ("Exception parsing response {0}: {1}", xmlResponse, e);
				return null;
			}
		    var root = xml.Root;

			if (root.Name != "methodResponse" ) return null;
			var @params = root.Element ("params");
			// A reply carrying <fault> instead of <params> ends here with null.
			if (@params == null) return null;

			var responseParams = new List<object> ();
			foreach (var param in @params.Elements ("param")) {
				var value = param.Element ("value");

				var returnedParam = ParseValue (value);
				responseParams.Add (returnedParam);
			}
			return responseParams.ToArray ();
		}

		/// <summary>
		/// The decoded type comes only from the name of the first child element. A value with no
		/// child elements, such as bare text, returns null.
		/// </summary>
		internal object ParseValue (XElement value ) {
			if (value.NodeType == XmlNodeType.Text) {
				return value.Value;
			}
			if (value.HasElements) {
			var fencepost = value.Elements ().GetEnumerator ();
			fencepost.MoveNext (); // Advance iterator
			var firstChild = fencepost.Current;
				switch (firstChild.Name.ToString()) {
				case "i4":
		    		case "int":
				case "integer":
					return int.Parse (firstChild.Value, CultureInfo.InvariantCulture);
				case "boolean":
			    		var stringValue = firstChild.Value.ToUpper ();
					// The comparison is case-insensitive: "1", "true" and "t" give true, and any
					// other text gives false.
					return (stringValue == "1" || stringValue == "TRUE" || stringValue == "T");
				case "double":
					return double.Parse (firstChild.Value, CultureInfo.InvariantCulture);
		    		case "string":
					return firstChild.Value;
				case "array":
					var data = firstChild.Element ("data");
					var list = new List<object> ();
					if (data != null) {
					       var elements = data.Elements ("value");
					       if (elements != null) {
						       foreach (var valueChild in elements) {
							       var element = ParseValue (valueChild);
							       list.Add (element);
						       }
					       }
					}
				       	// A missing <data> element gives an empty array rather than null.
				       	return list.ToArray ();
			       case "struct":
				       {
					       var dict = new Dictionary<string, object> ();
					       var elements = firstChild.Elements ("member");
					       foreach (var member in elements) {
						       var keyName = member.Element ("name");
						       var val = ParseValue(member.Element ("value"));
						       // If a member name repeats, the later value overwrites the earlier
						       // one.
						       dict [keyName.Value] = val;
					       }
					       return dict;
				       }
				}
			// Reached for any type name not handled above, such as dateTime.iso8601 or base64.
			throw new XmlRpcFaultException (string.Format ("Can't decode response type {0}", firstChild.Name));
			}
			return null;
		}

		void Log (string text, params object[] args) {
			if (Logger != null)
				Logger.Info (text, args);
		}
		void LogError (string text, params object[] args) {
			if (Logger != null)
				Logger.Error (text, args);
		}
	}
}
