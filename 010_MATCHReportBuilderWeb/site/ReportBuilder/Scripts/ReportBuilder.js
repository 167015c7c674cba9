// The report builder's client script: the calls the pages' code emits, the JSON-RPC calls to
// RBService, and dialogs opened as windows that hand their window.returnValue to their opener.

function queryValue(name) {
    var m = new RegExp('[?&]' + name + '=([^&]*)', 'i').exec(location.search);
    return m ? decodeURIComponent(m[1].replace(/\+/g, ' ')) : '';
}

function withInstance(url) {
    var instance = queryValue('ProductInstance');
    return instance ? url + (url.indexOf('?') < 0 ? '?' : '&') + 'ProductInstance=' + encodeURIComponent(instance) : url;
}

function screenSize() {
    return '&w=' + screen.width + '&h=' + screen.height;
}

// A JSON-RPC call to RBService; an error is shown and gives null.
function rbCall(method, params) {
    var x = new XMLHttpRequest();
    x.open('POST', withInstance('RBService.ashx'), false);
    x.setRequestHeader('Content-Type', 'application/json');
    x.send(JSON.stringify({ id: 1, method: method, params: params }));
    var reply = JSON.parse(x.responseText);
    if (reply.error) {
        alert(reply.error.message);
        return null;
    }
    return reply.result;
}

// Opens a dialog page; its window.returnValue, set before it closes, goes to onReturn.
function openDialog(url, onReturn, width, height) {
    window.rbDialogReturn = onReturn;
    return window.open(withInstance(url), '_blank', 'width=' + (width || 520) + ',height=' + (height || 460) + ',resizable=yes,scrollbars=yes');
}

// A dialog's close hands its returnValue to the opener's callback.
var rbWindowClose = window.close;
window.close = function () {
    if (window.opener && window.opener.rbDialogReturn) {
        try { window.opener.rbDialogReturn(window.returnValue); } catch (e) { }
    }
    rbWindowClose.call(window);
};

// ---- Report manager ----
var selectedRow = null;

function rowSelect() {
    var row = window.event.currentTarget;
    if (selectedRow) selectedRow.className = 'lvItem';
    selectedRow = row;
    row.className = 'lvItem selected';
    row.tabIndex = 0;
    row.focus();
}

function selectedReportId() {
    if (!selectedRow) {
        alert('Select a report first.');
        return null;
    }
    return selectedRow.getAttribute('ReportId');
}

function handleKeys(row) {
    var key = window.event.keyCode;
    if (key == 13) openReport();
    else if (key == 46) deleteReport();
}

function openReport() {
    var id = selectedReportId();
    if (id == null) return;
    if (rbCall('isAllowedToView', [parseInt(id)]) === false) {
        alert('You are not allowed to view this report.');
        return;
    }
    window.open(withInstance('RBReportViewer.aspx?ReportId=' + id + '&cmd=open&t=' + new Date().getTime() + screenSize()), '_blank');
}

function newReport() {
    openDialog('RBNewReport.aspx', function () { location.reload(); }, 700, 560);
}

function deleteReport() {
    var id = selectedReportId();
    if (id == null || !confirm("Delete the report '" + selectedRow.getAttribute('ReportName') + "'?")) return;
    var result = rbCall('deleteReport', [parseInt(id)]);
    if (result == null) return;
    if (result.statusCode == 0) {
        selectedRow.parentNode.removeChild(selectedRow);
        selectedRow = null;
    }
    alert(result.message);
}

function copyReport() {
    var id = selectedReportId();
    if (id == null) return;
    var result = rbCall('copyReport', [parseInt(id)]);
    if (result == null) return;
    alert(result.message);
    if (result.statusCode == 0) location.reload();
}

function renameReport() {
    var id = selectedReportId();
    if (id == null) return;
    var name = prompt('New report name', selectedRow.getAttribute('ReportName'));
    if (!name) return;
    var result = rbCall('renameReport', [parseInt(id), name]);
    if (result == null) return;
    if (result.statusCode == 0) {
        selectedRow.setAttribute('ReportName', name);
        selectedRow.cells[0].textContent = name;
    }
    else
        alert(result.message);
}

function reportProperties() {
    var id = selectedReportId();
    if (id != null) openDialog('ReportProperties.aspx?reportId=' + id, function () { location.reload(); }, 760, 600);
}

function saveOnDisk() {
    var id = selectedReportId();
    if (id == null) return;
    document.getElementById('hdnReportId').value = id;
    document.getElementById('btnSave').click();
}

function baseViewRights(entityType) {
    window.open(withInstance('RBBaseViewRights.aspx?EntityType=' + entityType), '_blank', 'width=640,height=560');
}

// ---- Wizard ----
// Keeps an element's scroll position across postbacks.
function loadMetaInfo(id, property) {
    var el = document.getElementById(id);
    if (!el) return;
    var saved = sessionStorage.getItem(id + '.' + property);
    if (saved != null) el[property] = saved;
    el.addEventListener('scroll', function () { sessionStorage.setItem(id + '.' + property, el[property]); });
}

function cbInternal_Checked(cb) {
    var inputs = document.querySelectorAll('input[id^="cbGroup_"]');
    for (var i = 0; i < inputs.length; i++) {
        inputs[i].disabled = !cb.checked;
        var aggregate = document.getElementById(inputs[i].id.replace('cbGroup_', 'ddAggregate_'));
        if (aggregate && aggregate.getAttribute('aggAllowed') == '1') aggregate.disabled = !cb.checked;
    }
}

// Ticking a column's filter enables its filter value and its save box.
function onChkBoxFilterChanged(cb, e) {
    var row = cb.parentNode;
    while (row && row.tagName != 'TR') row = row.parentNode;
    var fields = row.cells[3].querySelectorAll('input,select');
    for (var i = 0; i < fields.length; i++) fields[i].disabled = !cb.checked;
    var save = document.getElementById(cb.id.replace('cbFilter_', 'cbSaveFilter_'));
    if (save) {
        save.disabled = !cb.checked;
        if (!cb.checked) save.checked = false;
    }
}

function cbGroup_Checked(cb, aggregateId) {
    var aggregate = document.getElementById(aggregateId);
    if (aggregate && cb.checked) aggregate.selectedIndex = 0;
}

// The help list of a filter column's values, under its text box.
var helpBox = null;

function showHideColHelpButton(box, show) {
    helpBox = box;
    var list = rbCall('getHelpDataSource', [queryValue('ReportId'), box.getAttribute('caption'), '', box.getAttribute('lastCode') || '', box.value, true]);
    showUnder(box, 'divColHelp', show ? list : null);
}

// Shows the HTML (a list from RBService) in a box under the element, or hides the box.
function showUnder(element, id, html) {
    var holder = document.getElementById(id);
    if (!holder) {
        holder = document.createElement('div');
        holder.id = id;
        holder.style.position = 'absolute';
        document.body.appendChild(holder);
    }
    var r = element.getBoundingClientRect();
    holder.style.left = (r.left + window.scrollX) + 'px';
    holder.style.top = (r.bottom + window.scrollY) + 'px';
    holder.innerHTML = html || '';
    holder.style.display = html ? 'block' : 'none';
}

function selectColHelp(list) {
    if (helpBox && list.selectedIndex >= 0) helpBox.value = list.options[list.selectedIndex].value;
    document.getElementById('divColHelp').style.display = 'none';
}

// ---- Report viewer ----
var gridId = null, selectedHeader = null;

function viewerPostBack(command) {
    showHideWaitDiv(true);
    __doPostBack('rptViewer', command);
}

function initGrid(id) {
    gridId = id;
    var data = document.getElementById(id + '$divGridData');
    var dummy = document.getElementById(id + '$divDummy');
    var scroll = document.getElementById(id + '$divDummyScroll');
    var table = document.getElementById(id + '$grid$data');
    if (dummy && data && table) {
        scroll.style.height = table.offsetHeight + 'px';
        dummy.onscroll = function () { data.scrollTop = dummy.scrollTop; };
    }
    var cells = headerCells();
    for (var i = 0; i < cells.length; i++) {
        cells[i].onclick = function () {
            if (selectedHeader) selectedHeader.classList.remove('selected');
            selectedHeader = this;
            this.classList.add('selected');
        };
    }
}

// The column a command works on: the header cell clicked last.
function selectedColumn() {
    if (!selectedHeader) {
        alert('Click a column heading first.');
        return null;
    }
    return { caption: selectedHeader.textContent, index: parseInt(selectedHeader.className.replace(/\D/g, '')), cell: selectedHeader };
}

function headerCells() {
    return document.getElementById(gridId + '$grid$header').rows[0].cells;
}

function groupColumn() {
    var col = selectedColumn();
    if (col) viewerPostBack('group[' + col.caption + ',' + (document.getElementById(gridId + '$groupBar').querySelectorAll('td').length + 1) + ']');
}

function ungroupColumn() {
    var groups = document.getElementById(gridId + '$groupBar').querySelectorAll('td');
    if (groups.length == 0) return;
    var last = groups[groups.length - 1];
    viewerPostBack('ungroup[' + last.textContent + ',' + groups.length + ',0]');
}

function sortColumn(direction) {
    var col = selectedColumn();
    if (col) viewerPostBack('sort[' + col.index + ':' + direction + ']');
}

function moveColumn(step) {
    var col = selectedColumn();
    if (!col) return;
    var cells = headerCells(), i = Array.prototype.indexOf.call(cells, col.cell) + step;
    if (i < 0 || i >= cells.length) return;
    var target = parseInt(cells[i].className.replace(/\D/g, ''));
    viewerPostBack('moveCol[' + col.caption + ',' + target + ']');
}

function removeColumn() {
    var col = selectedColumn();
    if (col && confirm("Remove the column '" + col.caption + "'?")) viewerPostBack('colRemove[' + col.caption + ']');
}

function setAggregate(list) {
    var col = selectedColumn();
    if (col) viewerPostBack('setColAggregate[' + col.caption + ',' + list.value + ']');
}

function setFooterAggregate(list) {
    var col = selectedColumn();
    if (!col) return;
    var text = rbCall('getColFooterAggregate', [queryValue('ReportId'), col.caption, list.value]);
    var footer = document.getElementById(gridId + '$grid$footer').querySelector('td.c' + col.index);
    if (footer) footer.innerHTML = text || '&nbsp;';
}

function setBorders(list) {
    viewerPostBack('setBorders[' + list.value + ']');
}

function gotoPage(page) {
    var size = document.getElementById('txtPageSize').value;
    var total = parseInt(document.getElementById('lblTo').textContent);
    if (page == 'next') page = parseInt(document.getElementById('lblFrom').textContent) + 1;
    if (page == 'prev') page = parseInt(document.getElementById('lblFrom').textContent) - 1;
    if (page == 'last') page = total;
    if (page < 1) page = 1;
    viewerPostBack('gotoPage[' + page + ',' + size + ']');
}

function setReportNavigator(page, total, size) {
    document.getElementById('lblFrom').textContent = page;
    document.getElementById('lblTo').textContent = total;
    document.getElementById('txtPageSize').value = size;
}

function showColumnRebind() {
    alert('Some columns of this report are no longer in its base views. Select the columns again.');
}

function reloadReportStyleSheet() {
    var links = document.getElementsByTagName('link');
    for (var i = 0; i < links.length; i++) {
        if (links[i].href.indexOf('RBCssBuilder.ashx') >= 0)
            links[i].href = links[i].href.replace(/&t=[^&]*/, '') + '&t=' + new Date().getTime();
    }
}

function showHideWaitDiv(show) {
    var div = document.getElementById('waitDiv');
    if (div) div.style.display = show ? 'block' : 'none';
}

function txtFilter_keyup(box) {
    if (window.event && window.event.keyCode == 13)
        viewerPostBack('setColumnFilter[' + box.getAttribute('columnName') + ',' + box.value + ']');
}

var filterBox = null;

// The list of a column's values under its filter box.
function showhideFilterButton(box, show) {
    filterBox = box;
    showUnder(box, 'divFilterList', show ? rbCall('getFilterColumn', [queryValue('ReportId'), box.getAttribute('columnName')]) : null);
}

function ddlFilter_SelectedIndexChanged(list) {
    var value = list.selectedIndex <= 0 ? '' : list.options[list.selectedIndex].text;
    document.getElementById('divFilterList').style.display = 'none';
    viewerPostBack('setColumnFilter[' + list.getAttribute('ColumnCaption') + ',' + value + ']');
}

function reloadViewer() {
    viewerPostBack('reload[false,false]');
}

function columnDialog(page, extra) {
    var col = selectedColumn();
    if (col) openDialog(page + '?ReportId=' + encodeURIComponent(queryValue('ReportId')) + '&col=' + encodeURIComponent(col.caption) + (extra || ''), reloadViewer);
}

function reportDialog(page) {
    openDialog(page + '?ReportId=' + encodeURIComponent(queryValue('ReportId')), reloadViewer);
}

function saveReport() {
    var result = rbCall('saveReport', [queryValue('ReportId')]);
    if (result == null) return;
    alert(result.message);
    if (result.statusCode == 0 && String(result.param) != queryValue('ReportId'))
        location.href = withInstance('RBReportViewer.aspx?ReportId=' + result.param + screenSize());
}

function closeReport() {
    var result = rbCall('closeReport', [queryValue('ReportId'), false]);
    if (result && result.statusCode == 1) {
        if (confirm(result.message)) saveReport();
        result = rbCall('closeReport', [queryValue('ReportId'), true]);
    }
    window.close();
}

function exportReport(page) {
    window.open(withInstance(page + '?ReportId=' + encodeURIComponent(queryValue('ReportId'))), '_blank', 'width=420,height=260');
}

// ---- Column sorting and grouping dialogs: rows of the list, applied to the viewer ----
function row_DblClick() {
    var row = window.event.currentTarget;
    if (row.getAttribute('isGroupedColumn') == 'true') return;
    var cell = row.cells[1];
    var ascending = cell.getAttribute('sortType') == 'A';
    cell.setAttribute('sortType', ascending ? 'D' : 'A');
    cell.textContent = ascending ? 'Descending' : 'Ascending';
}

function addListRow(tableId, withSort) {
    var dd = document.getElementById('ddColumns');
    var table = document.getElementById(tableId);
    var row = table.insertRow(-1);
    var cell = row.insertCell(-1);
    cell.textContent = dd.options[dd.selectedIndex].text;
    cell.setAttribute('colIndex', dd.value);
    if (withSort) {
        cell = row.insertCell(-1);
        cell.textContent = 'Ascending';
        cell.setAttribute('sortType', 'A');
        row.ondblclick = row_DblClick;
    }
}

function removeListRow(tableId) {
    var table = document.getElementById(tableId);
    if (table.rows.length > 0) table.deleteRow(table.rows.length - 1);
}

function applySorting() {
    var rows = document.getElementById('tbColumnSort').rows, list = [];
    for (var i = 0; i < rows.length; i++) list.push(rows[i].cells[0].getAttribute('colIndex') + ':' + rows[i].cells[1].getAttribute('sortType'));
    window.returnValue = 'sort[' + list.join(',') + ']';
    window.close();
}

function applyGrouping() {
    var rows = document.getElementById('tbGroupColumns').rows, list = [];
    for (var i = 0; i < rows.length; i++) list.push(rows[i].cells[0].getAttribute('colIndex'));
    window.returnValue = 'colGrouping[' + list.join(',') + ']';
    window.close();
}

// The sorting and grouping dialogs return the viewer command to run.
function commandDialog(page) {
    openDialog(page + '?ReportId=' + encodeURIComponent(queryValue('ReportId')), function (command) { if (command) viewerPostBack(command); });
}

// The host's date picker: the browser's own.
function calendarPick(box) {
    box.placeholder = 'dd/mm/yyyy';
}
