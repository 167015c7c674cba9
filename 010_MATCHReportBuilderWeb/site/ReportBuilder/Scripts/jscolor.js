// The colour pickers of the report settings: the browser's colour inputs, kept in step with the
// hidden fields that hold the colours as RRGGBB.
var jscolor = {
    bind: function () {
        var pairs = [['pickForeColor', 'hdnForeColor'], ['pickBackColor', 'hdnBackColor']];
        for (var i = 0; i < pairs.length; i++) {
            var picker = document.getElementById(pairs[i][0]), field = document.getElementById(pairs[i][1]);
            if (picker && field && field.value) picker.value = '#' + field.value.replace('#', '').toLowerCase();
        }
    }
};
