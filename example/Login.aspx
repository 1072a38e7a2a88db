<%-- Stand-in for DNN's login page: a user name that exists signs in and goes back to returnurl. --%>
<%@ Page Language="C#" %>
<%@ Import Namespace="Npgsql" %>
<script runat="server">
    string message;

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        if (Request.HttpMethod != "POST")
            return;
        string name = Request.Form["username"] ?? string.Empty;
        using (var connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["SiteSqlServer"].ConnectionString))
        {
            connection.Open();
            var command = new NpgsqlCommand("SELECT count(*) FROM Users WHERE Username = @name", connection);
            command.Parameters.AddWithValue("name", name);
            if ((long)command.ExecuteScalar() == 0)
            {
                message = name == string.Empty ? "Enter your user name." : "User \"" + name + "\" not found.";
                return;
            }
        }
        FormsAuthentication.SetAuthCookie(name, false);
        Response.Redirect(Request.QueryString["returnurl"] ?? "~/Default.aspx?tabid=1");
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Login</title></head>
<body>
<form method="post">
<p><%= HttpUtility.HtmlEncode(message) %></p>
<label>User name <input name="username" /></label>
<button type="submit">Login</button>
</form>
</body>
</html>
