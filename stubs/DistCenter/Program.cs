// Stand-in for the Solvelin distribution center (the SOAP service AocdayWebService.asmx), which
// can't be had here. It serves the packages aocday_N.pkg of a folder through the three operations
// that the client in src/AocDayWS.cs calls (SOAP 1.1, document/literal, wrapped, namespace
// http://tempuri.org/), reading the folder at each request.
// Usage: mono distcenter.exe PORT PACKAGE_DIR
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace DistCenter
{
	class Program
	{
		static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
		static readonly XNamespace Tns = "http://tempuri.org/";

		static void Main( string[] args )
		{
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add( "http://127.0.0.1:" + args[0] + "/" );
			listener.Start();
			Console.WriteLine( "serving {0} at http://127.0.0.1:{1}/AocdayWebService.asmx", args[1], args[0] );
			while( true ) {
				HttpListenerContext ctx = listener.GetContext();
				XElement body;
				try {
					body = Answer( ctx.Request, args[1] );
					ctx.Response.StatusCode = 200;
				}
				catch( Exception ex ) {
					body = new XElement( Soap + "Fault", new XElement( "faultcode", "soap:Server" ), new XElement( "faultstring", ex.Message ), new XElement( "detail" ) );
					ctx.Response.StatusCode = 500;
				}
				XElement envelope = new XElement( Soap + "Envelope", new XAttribute( XNamespace.Xmlns + "soap", Soap ), new XElement( Soap + "Body", body ) );
				byte[] bytes = Encoding.UTF8.GetBytes( envelope.ToString( SaveOptions.DisableFormatting ) );
				ctx.Response.ContentType = "text/xml; charset=utf-8";
				ctx.Response.ContentLength64 = bytes.Length;
				ctx.Response.OutputStream.Write( bytes, 0, bytes.Length );
				ctx.Response.Close();
			}
		}

		static XElement Answer( HttpListenerRequest request, string dir )
		{
			if( request.HttpMethod != "POST" || !request.Url.AbsolutePath.EndsWith( "/AocdayWebService.asmx", StringComparison.OrdinalIgnoreCase ) )
				throw new Exception( "no such service: " + request.HttpMethod + " " + request.Url.AbsolutePath );
			string operation = ( request.Headers["SOAPAction"] ?? "" ).Trim( '"' ).Split( '/' ).Last();
			XElement call = XDocument.Load( request.InputStream ).Root.Element( Soap + "Body" ).Elements().First();

			// UpdateId = N of aocday_N.pkg, TimeStamp = last write time, Description = file name
			var packages = Directory.GetFiles( dir, "aocday_*.pkg" )
				.Select( f => new FileInfo( f ) )
				.Where( f => Regex.IsMatch( f.Name, @"^aocday_\d+\.pkg$" ) )
				.Select( f => new { Id = int.Parse( Regex.Match( f.Name, @"\d+" ).Value ), File = f } )
				.OrderBy( p => p.Id )
				.Select( p => new { p.Id, p.File, Fields = new object[] {
					new XElement( Tns + "UpdateId", p.Id ),
					new XElement( Tns + "TimeStamp", p.File.LastWriteTime ),
					new XElement( Tns + "Description", p.File.Name ) } } )
				.ToList();

			switch( operation ) {
			case "GetLastPackage":
				var last = packages.LastOrDefault();
				return Response( operation, last == null ? null : new XElement( Tns + "GetLastPackageResult", last.Fields ) );
			case "GetPackagesForUpdate":
				int lastId = (int)call.Element( Tns + "lastId" ), max = (int)call.Element( Tns + "max" );
				return Response( operation, new XElement( Tns + "GetPackagesForUpdateResult",
					packages.Where( p => p.Id > lastId ).Take( max ).Select( p => new XElement( Tns + "Package", p.Fields ) ) ) );
			case "GetFile":
				int id = (int)call.Element( Tns + "id" );
				var package = packages.FirstOrDefault( p => p.Id == id );
				if( package == null )
					throw new Exception( "no such package: " + id );
				return Response( operation, new XElement( Tns + "GetFileResult", Convert.ToBase64String( File.ReadAllBytes( package.File.FullName ) ) ) );
			}
			throw new Exception( "unknown operation: " + operation );
		}

		static XElement Response( string operation, XElement result )
		{
			return new XElement( Tns + ( operation + "Response" ), result );
		}
	}
}
