/*
 * Converts an XML file of routes into a JavaScript module. Each route element becomes a keyed JSON
 * object holding its head attributes and a PointData array built from its children. export drives
 * the pass and calls writeHead, then writeData, inside each route's object on one JsonWriter over
 * a shared StringWriter. It then writes that text and appends the accessor code.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;
using Newtonsoft.Json;

public class ExportRoute
{
	public void export(string fileName, string dstFile)
	{
		XmlDocument doc  = new XmlDocument();
		// With a null resolver, Load does not fetch DTDs or external entities named in the source
		// XML.
		doc.XmlResolver = null;
		try
		{
			StringWriter strWriter = new StringWriter();
			doc.Load(fileName);
			// Only the first RouteData directly under root is selected; the loop then walks its
			// following siblings whatever their element names.
			XmlNode route = doc.SelectSingleNode("/root/RouteData");
			if( route != null )
			{
				strWriter.WriteLine("var RouteData = ");

				JsonWriter writer = new JsonTextWriter(strWriter);
				writer.WriteStartObject(); 
				
				while(route != null)
				{
					// The ID attribute becomes the object key, so duplicate IDs give duplicate
					// keys; a missing ID throws before anything is written.
					writer.WritePropertyName(route.Attributes["ID"].Value); 

					writer.WriteStartObject();
					writeHead(writer, route);
					writeData(writer, route);
					writer.WriteEndObject();
					
					strWriter.Write("\n\n");
					route = route.NextSibling;
				}

				writer.WriteEndObject();
			}
			
			// With no RouteData element the file holds only the appended template.
			File.WriteAllText(dstFile, strWriter.ToString(), Encoding.UTF8);
			File.AppendAllText( dstFile, CODE_TEMPLATE, Encoding.UTF8);
		}
		catch (Exception ex)
		{
			// Any parse, attribute or conversion failure lands here, so the destination file is
			// not written.
			Console.WriteLine(ex.ToString());
		}
		
	}

	private void writeHead(JsonWriter writer, XmlNode node)
	{
		writer.WritePropertyName("ID"); 
		writer.WriteValue( Convert.ToInt32( node.Attributes["ID"].Value) );

		writer.WritePropertyName("StartPosX"); 
		writer.WriteValue( Convert.ToDouble( node.Attributes["StartPosX"].Value) );
		
		writer.WritePropertyName("StartPosY"); 
		writer.WriteValue( Convert.ToDouble( node.Attributes["StartPosY"].Value) );
		
		writer.WritePropertyName("LifeTime"); 
		writer.WriteValue( Convert.ToDouble( node.Attributes["LifeTime"].Value) );
	}

	private void writeData(JsonWriter writer, XmlNode node)
	{
		writer.WritePropertyName("PointData");

		writer.WriteStartArray();

		// Every child of the route is read as a point and needs all four attributes.
		node = node.FirstChild;
		while(node != null)
		{
			writer.WriteStartObject();
			writer.WritePropertyName("Speed"); 
			writer.WriteValue( Convert.ToDouble( node.Attributes["Speed"].Value ) );

			writer.WritePropertyName("Ratotion"); 
			writer.WriteValue( Convert.ToDouble( node.Attributes["Ratotion"].Value ) );

			writer.WritePropertyName("Gradient"); 
			writer.WriteValue( Convert.ToDouble( node.Attributes["Gradient"].Value ) );
			
			writer.WritePropertyName("Duration"); 
			writer.WriteValue( Convert.ToDouble( node.Attributes["Duration"].Value ) );
			
			writer.WriteEndObject();

			node = node.NextSibling;
		}
		writer.WriteEndArray();
	}	

	private const string CODE_TEMPLATE = "\r\n\r\nmodule.exports = {\r\n    getData : function(key){{ \r\n        if( key == null || key == undefined )\r\n            return null;\r\n\t    return RouteData[key];\r\n\t}},\r\n\r\n    getAllData : function(){{ \r\n\t    return RouteData;\r\n\t}},\r\n}\r\n";
}
