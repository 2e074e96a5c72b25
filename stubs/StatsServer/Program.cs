// Stand-in for the game's web server (bug reports and web stats): listens on 127.0.0.1 on the port given on the
// command line, prints each request's path and form fields, and answers "ok".
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

public static class StatsServer
{
	public static int Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Console.WriteLine("stats server listening on 127.0.0.1:" + port);
		while (true)
		{
			HttpListenerContext ctx = listener.GetContext();
			string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
			Console.WriteLine(ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath);
			var fields = HttpUtility.ParseQueryString(body);
			foreach (string key in fields.AllKeys)
				Console.WriteLine("  " + key + " = " + fields[key]);
			byte[] ok = Encoding.UTF8.GetBytes("ok");
			ctx.Response.ContentLength64 = ok.Length;
			ctx.Response.OutputStream.Write(ok, 0, ok.Length);
			ctx.Response.Close();
		}
	}
}
