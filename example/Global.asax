<%@ Application Language="C#" %>
<script runat="server">
    void Application_Start(object sender, EventArgs e)
    {
        CysaRix.CalendarPro.Example.ExampleSite.Start();
    }
</script>
