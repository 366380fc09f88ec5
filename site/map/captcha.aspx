<%@ Page Language="C#" EnableSessionState="True" %>
<% Session["captcha"] = Extra.CCaptcha.getValue(5); %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>Captcha</title></head>
<body>
<img src="captcha.do" alt="captcha">
</body>
</html>
