// The site's own script: the namespace() the script actions call, posts with the page's
// anti-forgery token, panels and dialogs loaded from partial views, forms posted as AJAX,
// jqGrid lists and category/account trees over the JSON actions.
function namespace(name) {
    var o = window;
    $.each(name.split("."), function (i, part) { o = o[part] = o[part] || {}; });
    return o;
}

$.ajaxSettings.traditional = true; // lists post as name=a&name=b, as MVC binds them

var wcc = {
    token: function () { return $("#wcc-token input[name=__RequestVerificationToken]").val(); },

    post: function (url, data, done) {
        return $.post(url, $.extend({ __RequestVerificationToken: wcc.token() }, data), done);
    },

    // A partial view into a panel (or the dialog when no target is given).
    load: function (url, data, target) {
        var box = $(target || "#wcc-dialog");
        return wcc.post(url, data, function (html) { box.html(html).show(); wcc.init(box); });
    },

    closeDialog: function () { $("#wcc-dialog").hide().empty(); },

    show: function (form, result) {
        $(form).find(".wcc-result").text(typeof result === "string" ? result : JSON.stringify(result));
    },

    // Edit sets (name, phone, ... rows) post as List[index].Field, numbered at submit.
    number: function (form) {
        $(form).find("[data-list]").each(function () {
            var list = $(this).data("list");
            $(this).children(".editFieldRow").each(function (i) {
                $(this).find("[data-field]").each(function () {
                    this.name = list + "[" + i + "]." + $(this).data("field");
                });
            });
        });
    },

    // Forms of class wcc-form post their fields by AJAX and show the JSON reply.
    submit: function (form) {
        wcc.number(form);
        var data = {};
        $.each($(form).serializeArray(), function (i, f) { if (!(f.name in data)) data[f.name] = f.value; });
        if ($(form).data("json")) { var wrapped = {}; wrapped[$(form).data("json")] = JSON.stringify(data); data = wrapped; }
        return wcc.post(form.action, data, function (result) { wcc.show(form, result); $(form).trigger("wcc-done", [result]); });
    },

    contactColumns: ["Default", "HasImages", "DisplayName", "Company", "Phone", "Email", "Department", "Job", "Address",
        "Fax", "CellPhone", "Url", "Creator", "ModifiedTimeUTC", "CreateTimeUTC", "Category", "PermissionType"],

    // jqGrid over a grid action; reader maps the action's JSON names, postData adds its parameters,
    // sortname is the column the action sorts by first (sidx).
    grid: function (table, url, columns, reader, postData, sortname) {
        var model = $.map(columns, function (c, i) { return { name: c, index: c, hidden: i === 0 || c === "PermissionType" }; });
        $(table).jqGrid({
            url: url, datatype: "json", mtype: "POST", colNames: columns, colModel: model, rowNum: 20, sortname: sortname,
            pager: $(table).next(".wcc-pager"), multiselect: true, jsonReader: $.extend({ repeatitems: true, cell: "cell", id: "id" }, reader),
            postData: $.extend({ __RequestVerificationToken: wcc.token() }, postData),
            ondblClickRow: function (id) { $(table).trigger("wcc-open", [id]); }
        });
    },
    contactGrid: function (table, url, postData) {
        wcc.grid(table, url, wcc.contactColumns, { root: "rows", page: "current_page", total: "total_pages", records: "total" }, postData, "DisplayName");
    },
    reloadGrid: function (table, postData) {
        $(table).jqGrid("setGridParam", { postData: postData, page: 1 }).trigger("reloadGrid");
    },
    // Guid and RowVersion (first cell) of the selected rows, as the card actions read them.
    selectedContacts: function (table) {
        return $.map($(table).jqGrid("getGridParam", "selarrrow"), function (id) {
            return { Guid: id, RowVersion: $(table).jqGrid("getCell", id, "Default") };
        });
    },

    // A tree of {title,key,children,isLazy} nodes; lazy nodes load from the ul's data-lazy url.
    tree: function (ul, url, data) {
        ul = $(ul);
        return wcc.post(url, data, function (nodes) { ul.empty(); wcc.nodes(ul, nodes); });
    },
    nodes: function (ul, nodes) {
        $.each(nodes || [], function (i, n) {
            var li = $("<li/>").attr("data-key", n.key).data("node", n)
                .append($("<a href='#' class='wcc-node'/>").text(n.title)).appendTo(ul);
            if (n.children && n.children.length) wcc.nodes($("<ul/>").appendTo(li), n.children);
        });
    },

    init: function (scope) {
        $(scope).find("[data-grid]").each(function () { wcc.contactGrid(this, $(this).data("grid"), $(this).data("post") || {}); });
        $(scope).find("[data-tree]").each(function () { wcc.tree(this, $(this).data("tree"), $(this).data("post") || {}); });
        $(scope).find("[data-load]").each(function () { wcc.load($(this).data("load"), $(this).data("post") || {}, this); });
    }
};

$(document)
    .on("submit", "form.wcc-form", function (e) { e.preventDefault(); wcc.submit(this); })
    .on("click", "[data-dialog]", function (e) { e.preventDefault(); wcc.load($(this).data("dialog"), $(this).data("post") || {}); })
    .on("click", "[data-panel]", function (e) { e.preventDefault(); wcc.load($(this).data("panel"), $(this).data("post") || {}, "#wcc-panel"); })
    .on("click", ".wcc-close", function (e) { e.preventDefault(); wcc.closeDialog(); })
    .on("click", "[data-row]", function (e) {
        e.preventDefault();
        var set = $(this).closest(".editSet").find("[data-list]").first();
        wcc.post($(this).data("row"), $(this).data("post") || {}, function (html) { set.append(html); });
    })
    .on("click", ".wcc-node", function (e) {
        e.preventDefault();
        var li = $(this).closest("li"), tree = li.closest("[data-tree]"), node = li.data("node");
        tree.find(".wcc-node").removeClass("active"); $(this).addClass("active");
        if (node.isLazy && !li.children("ul").length && tree.data("lazy")) {
            var data = {}; data[tree.data("lazy-param")] = node.key;
            wcc.post(tree.data("lazy"), data, function (nodes) { wcc.nodes($("<ul/>").appendTo(li), nodes); });
        }
        tree.trigger("wcc-select", [node]);
    });

// 401: no one signed in; the __toc cookie tells a session that timed out from one never signed in.
$(document).ajaxError(function (e, xhr) {
    if (xhr.status !== 401) return;
    if (document.cookie.indexOf(WorldCardCloud.Env.cKeyToc + "=") >= 0) alert(xhr.statusText);
    location.href = WorldCardCloud.Env.loginUrl;
});

$(function () { wcc.init(document); });
