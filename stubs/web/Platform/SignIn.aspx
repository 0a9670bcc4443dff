<%@ Page Language="C#" Inherits="Welririx.Core.AccessControl.SignInPage" %>
<!DOCTYPE html>
<html>
<head><title>Sign in</title></head>
<body>
<form method="post" action="SignIn.aspx<%= Request.Url.Query %>">
<h1>Sign in</h1>
<p id="message"><%= Server.HtmlEncode(Message) %></p>
<p><label>User name <input id="UserName" name="UserName" /></label></p>
<p><label>Password <input id="Password" name="Password" type="password" /></label></p>
<p><input id="SignIn" type="submit" value="Sign in" /></p>
</form>
</body>
</html>
