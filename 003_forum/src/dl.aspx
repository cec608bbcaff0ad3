<%@ Page Language="c#" AutoEventWireup="false" Inherits="fentedor.forum.dl" %>
