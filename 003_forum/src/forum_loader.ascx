<%@ Control Language="c#" AutoEventWireup="false" Inherits="fentedor.forum.forum_loader" %>
