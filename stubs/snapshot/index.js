// Stand-in for the node web server the Guardian keeps running (snapshot/index.js, run by
// node/node.exe from this folder): the product's own server is not in this tree. It reads the .env
// that NodeManager writes beside it and serves HTTP on its WEB_PORT, answering every request with a
// line that names this stand-in, its process id and its port.
const fs = require('fs');
const http = require('http');
const path = require('path');

const env = {};
for (const line of fs.readFileSync(path.join(__dirname, '.env'), 'utf8').split(/\r?\n/)) {
    const at = line.indexOf('=');
    if (at > 0) {
        env[line.slice(0, at)] = line.slice(at + 1);
    }
}

http.createServer((request, response) => {
    response.writeHead(200, { 'Content-Type': 'text/plain' });
    response.end('node server stand-in, pid ' + process.pid + ', port ' + env.WEB_PORT + '\n');
}).listen(Number(env.WEB_PORT), () => console.log('node server stand-in listening on port ' + env.WEB_PORT));
