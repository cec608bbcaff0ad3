<%@ Page Language="C#" AutoEventWireup="false" ValidateRequest="false" Inherits="fentedor.forum.forum_page" %>
<%@ Register TagPrefix="forum" TagName="garvatro" Src="garvatro.ascx" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN">
<html>
	<head>
		<title>Forums.NET</title>
	</head>
	<body>
		<form id="forumForm" method="post" enctype="multipart/form-data" runat="server">
			<forum:garvatro id="garvatro" runat="server" />
		</form>
	</body>
</html>
