<%@ Page Language="C#" Inherits="Microsoft.SharePoint.WebControls.SPWebPartPage" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Easy Announcement</title></head>
<body><form runat="server"></form></body>
</html>
