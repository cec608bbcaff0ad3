<%@ Control Language="c#" AutoEventWireup="false" Inherits="fentedor.forum.garvatro" %>
