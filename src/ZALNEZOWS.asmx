<%@ WebService Language="C#" CodeBehind="ZALNEZOWS.asmx.cs" Class="ZALNEZO.TormeRa" %>
