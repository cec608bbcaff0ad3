<%@ Page Language="C#" AutoEventWireup="false" ValidateRequest="false" Inherits="fentedor.forum.forum_page" %>
<%@ Register TagPrefix="forum" TagName="forum_loader" Src="forum_loader.ascx" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN">
<html>
	<head>
		<title>Forums.NET</title>
	</head>
	<body>
		<form id="forumForm" method="post" enctype="multipart/form-data" runat="server">
			<forum:forum_loader id="forum_loader" runat="server" />
		</form>
	</body>
</html>
