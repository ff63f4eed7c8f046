<%@ Control Language="C#" AutoEventWireup="true" Inherits="Easy.Announcement.EasyAnnIsotopeUserControl" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<script runat="server">
    // Dates show and sort as yyyy-MM-dd, so that their text sorts in date order.
    protected string GetText(object value)
    {
        return value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd") : Convert.ToString(value);
    }
</script>
<div id="<%= ClientID %>" class="easy-announcement">
    <div id="errorMsg" runat="server" class="easy-error"></div>
    <% if (Items != null) { %>
    <div class="easy-buttons">
        <% if (FilterByChoices != null) { %>
        <button type="button" data-filter="*">all</button>
        <% foreach (string choice in FilterByChoices) { %>
        <button type="button" data-filter=".<%: GetCSSClassName(choice) %>"><%: choice %></button>
        <% } } %>
        <% foreach (string sortField in SortByChoices) { %>
        <button type="button" data-sort="<%: sortField.ToLower() %>"><%: sortField %></button>
        <% } %>
    </div>
    <div class="easy-tiles">
        <% foreach (SPListItem item in Items) { %>
        <div class="easy-tile <%: FilterByChoices != null ? GetCSSClassName(Convert.ToString(item[FilterByField])) : "" %>" style="width:30%;margin:5px;padding:5px;border:1px solid #ccc">
            <h3><%: item[TitleField] %></h3>
            <p><%: GetText(item[PublishDateField]) %></p>
            <p><%: item[SummaryField] %></p>
            <% foreach (string sortField in SortByChoices) { %>
            <span class="<%: sortField.ToLower() %>" hidden><%: GetText(item[sortField]) %></span>
            <% } %>
        </div>
        <% } %>
    </div>
    <script src="/_layouts/15/Easy.Announcement/isotope.pkgd.min.js"></script>
    <script>
        (function () {
            var root = document.getElementById('<%= ClientID %>');
            var iso = new Isotope(root.querySelector('.easy-tiles'), {
                itemSelector: '.easy-tile',
                layoutMode: 'fitRows',
                getSortData: <%= GetSortByDataJSON() %>
            });
            root.querySelectorAll('.easy-buttons button').forEach(function (button) {
                button.onclick = function () {
                    iso.arrange(button.dataset.filter ? { filter: button.dataset.filter } : { sortBy: button.dataset.sort });
                };
            });
        })();
    </script>
    <% } %>
</div>
