// 模板公用脚本（IE7 兼容：不用 JSON、querySelectorAll、addEventListener）
var cooReady = [];
// 页面已载入 jQuery 时用 jQuery 的 $，否则只提供 ready
if (!window.jQuery) window.$ = function (x) { return { ready: function (f) { cooReady.push(f); } }; };
function cooEsc(s) {
    return String(s).replace(/\\/g, '\\\\').replace(/"/g, '\\"').replace(/\r/g, '\\r').replace(/\n/g, '\\n').replace(/\t/g, '\\t');
}
// [{_Key,_Value}] -> JSON 文本（ComboBoxPairs 列表）
function cooJson(list) {
    var s = [];
    for (var i = 0; i < list.length; i++) {
        s.push('{"_Key":"' + cooEsc(list[i]._Key) + '","_Value":"' + cooEsc(list[i]._Value) + '"}');
    }
    return '[' + s.join(',') + ']';
}
function cooParse(json) { return eval('(' + json + ')'); }
// 收集容器内带 name 的输入项；keyFn 可改写键名
function cooCollect(id, keyFn) {
    var box = document.getElementById(id), list = [];
    if (!box) return list;
    var tags = ['input', 'select', 'textarea'];
    for (var t = 0; t < tags.length; t++) {
        var els = box.getElementsByTagName(tags[t]);
        for (var i = 0; i < els.length; i++) {
            var e = els[i], name = e.name || e.id, v;
            if (!name || e.type == 'button') continue;
            if (e.type == 'checkbox') v = e.checked ? 'true' : 'false';
            else if (e.tagName.toLowerCase() == 'select' && e.multiple) {
                var a = [];
                for (var j = 0; j < e.options.length; j++) if (e.options[j].selected) a.push(e.options[j].value);
                v = a.join(',');
            }
            else v = e.value;
            list.push({ _Key: keyFn ? keyFn(name) : name, _Value: v });
        }
    }
    return list;
}
function cooByName(name) { var l = document.getElementsByName(name); return l.length ? l[0] : null; }
// 勾选行：",checkbox_1,checkbox_2"
function cooChecked() {
    var s = '', l = document.getElementsByName('mainCheckBox');
    for (var i = 0; i < l.length; i++) if (l[i].checked) s += ',' + l[i].id;
    return s;
}
function cooOnload(f) {
    window.onload = function () {
        for (var i = 0; i < cooReady.length; i++) cooReady[i]();
        if (f) f();
    };
}
function cooClick(id, f) { var e = document.getElementById(id); if (e) e.onclick = function () { f(); return false; }; }
// 下拉数据源回填：json 为 [{_Key:名称,_Value:值}]
function cooFill(sel, json, val) {
    if (!sel) return;
    var l = cooParse(json), vals = ',' + (val || '') + ',';
    sel.options.length = 0;
    sel.options.add(new Option('', ''));
    for (var i = 0; i < l.length; i++) {
        var o = new Option(l[i]._Key, l[i]._Value);
        if (vals.indexOf(',' + l[i]._Value + ',') >= 0) o.selected = true;
        sel.options.add(o);
    }
}
function Html() { window.external.Html(); }
