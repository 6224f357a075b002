// 命令页共用（cmd.aspx、CmdH5.aspx、instructionGroup.aspx）：菜单与命令表单。
// 页面的 body 带 data-mds 以及 data-macid 或 data-userid。
var lgcItem = { serState: '服务状态', jammerPWD: '干扰器密码', set: '设置', passthrough: '透传' };
var data = { '39': 39, '59': 59, '68': 68 };
var arr = [];
var opt = { name: '', links: [] };

function menuLink(link) {
    return '<a href="javascript:showForm(' + link.id + ')">' + link.txt + '</a>';
}

function menuLine(o) {
    return '<li>' + o.name + ' ' + o.links.map(menuLink).join(' ') + '</li>';
}

function menuLine2(o) {
    return '<li>' + o.links.map(menuLink).join(' ') + '</li>';
}

function showMenu() {
    document.getElementById('menu').innerHTML = arr.join('');
}

function showForm(id) {
    var form = document.getElementById('cmdForm');
    if (!form) {
        form = document.createElement('form');
        form.id = 'cmdForm';
        form.innerHTML = '<input name="param" placeholder="param"> <input name="pwd" type="password" placeholder="pwd"> '
            + '<input name="cmdPwd" type="password" placeholder="cmdPwd"> <button>发送</button><pre id="answer"></pre>';
        form.onsubmit = function () { sendCommand(form); return false; };
        document.body.appendChild(form);
    }
    form.dataset.cmd = id;
}

function sendCommand(form) {
    var page = document.body.dataset;
    var body = new URLSearchParams({ method: 'sendCommand', mds: page.mds, macid: page.macid || '', user_id: page.userid || '',
        cmd: form.dataset.cmd, param: form.param.value, pwd: form.pwd.value, cmdPwd: form.cmdPwd.value });
    fetch('/APPAPIServices/GpsServiceApi/APPAPIServices/Command.aspx', { method: 'POST', body: body })
        .then(function (r) { return r.text(); })
        .then(function (text) { document.getElementById('answer').textContent = text; });
}
