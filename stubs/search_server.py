#!/usr/bin/env python3
"""Stand-in for the web image search that AutoSearcher reads (its result page no longer exists and
this machine has no internet). Not the real service: a small server on 127.0.0.1 that searches the
sample images of stubs/images (catalog.txt: a file name, a tab, its tags) and answers in the shape
that AutoSearcher.GetImages parses. It also serves each image, its thumbnail and a page for it.
The program reaches it for the search host through its HTTP proxy setting (http_proxy).
Run: python3 stubs/search_server.py [port]   (port 8123 when none is given)"""
import os, struct, sys, urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

HERE = os.path.dirname(os.path.abspath(__file__))
IMAGES = os.path.join(HERE, 'images')
PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 8123
BASE = '127.0.0.1:%d' % PORT
PAGE_SIZE = 20
# each imgsz name, with the longest side in pixels that it reaches
SIZES = [('icon', 64), ('small', 200), ('medium', 400), ('large', 800), ('xlarge', 1600), ('xxlarge', 1 << 30)]
TYPES = {'.jpg': 'image/jpeg', '.png': 'image/png', '.gif': 'image/gif', '.bmp': 'image/bmp', '.tif': 'image/tiff'}


def pixel_size(data):
    """(width, height) from the header of a png, gif, bmp, tif or jpg file."""
    if data[:4] == b'\x89PNG':
        return struct.unpack('>II', data[16:24])
    if data[:3] == b'GIF':
        return struct.unpack('<HH', data[6:10])
    if data[:2] == b'BM':
        w, h = struct.unpack('<ii', data[18:26])
        return w, abs(h)
    if data[:2] in (b'II', b'MM'):
        e = '<' if data[:2] == b'II' else '>'
        ifd = struct.unpack(e + 'I', data[4:8])[0]
        tags = {}
        for i in range(struct.unpack(e + 'H', data[ifd:ifd + 2])[0]):
            tag, kind, _, value = struct.unpack(e + 'HHI4s', data[ifd + 2 + 12 * i:ifd + 14 + 12 * i])
            tags[tag] = struct.unpack(e + 'H', value[:2])[0] if kind == 3 else struct.unpack(e + 'I', value)[0]
        return tags[256], tags[257]
    i = 2  # jpg: the segments up to the start of frame
    while data[i + 1] not in (0xC0, 0xC1, 0xC2):
        i += 2 + struct.unpack('>H', data[i + 2:i + 4])[0]
    h, w = struct.unpack('>HH', data[i + 5:i + 9])
    return w, h


def load_catalog():
    items = []
    with open(os.path.join(HERE, 'catalog.txt'), encoding='utf-8') as f:
        for n, line in enumerate(f):
            name, tags = line.rstrip('\n').split('\t')
            with open(os.path.join(IMAGES, name), 'rb') as img:
                w, h = pixel_size(img.read())
            size = next(s for s, longest in SIZES if max(w, h) <= longest)
            items.append(dict(id='img%03d' % n, name=name, tags=tags.split(), w=w, h=h, size=size))
    return items


CATALOG = load_catalog()
BY_ID = {it['id']: it for it in CATALOG}


def record(item):
    """A dyn.Img(...) record: GetImages takes its element[k] from field k + 1."""
    f = [''] * 16
    f[2] = item['id']
    f[3] = 'http://%s/image/%s' % (BASE, item['name'])
    f[4], f[5] = str(item['w']), str(item['h'])
    f[11] = '%s/page/%s' % (BASE, item['id'])
    f[12] = item['name']
    f[14] = 'http://%s/thumb' % BASE
    return 'dyn.Img("' + '","'.join(f) + '");\n'


def result_page(query):
    q = urllib.parse.parse_qs(query, encoding='shift_jis')
    words = q.get('q', [''])[0].lower().split()
    start = int(q.get('start', ['0'])[0])
    sizes = q['imgsz'][0].split('|') if 'imgsz' in q else None
    hits = [it for it in CATALOG
            if words and all(w in it['tags'] for w in words) and (sizes is None or it['size'] in sizes)]
    page = ['<html><head><meta http-equiv="content-type" content="text/html; charset=Shift_JIS">'
            '<title>画像検索</title></head><body><script>\n']
    page += [record(it) for it in hits[start:start + PAGE_SIZE]]
    page.append('dyn.Img.end();\n</script>\n')
    if start + PAGE_SIZE < len(hits):
        page.append('<a href="/images?start=%d"><b>次へ</b></a>\n' % (start + PAGE_SIZE))
    page.append('</body></html>\n')
    return ''.join(page).encode('shift_jis')


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        body, kind = None, 'text/html; charset=Shift_JIS'
        if url.path == '/images':
            body = result_page(url.query)
        elif url.path == '/thumb':
            item = BY_ID.get(urllib.parse.parse_qs(url.query).get('q', [''])[0][4:].split('http')[0])
            if item:
                body, kind = self.read_file('thumbs', os.path.splitext(item['name'])[0] + '.jpg'), 'image/jpeg'
        elif url.path.startswith('/image/'):
            name = os.path.basename(url.path)
            if name in (it['name'] for it in CATALOG):
                body, kind = self.read_file('', name), TYPES[os.path.splitext(name)[1]]
        elif url.path.startswith('/page/') and os.path.basename(url.path) in BY_ID:
            item = BY_ID[os.path.basename(url.path)]
            body = ('<html><body><img src="/image/%s"><p>%s</p></body></html>\n'
                    % (item['name'], ' '.join(item['tags']))).encode('shift_jis')
        if body is None:
            self.send_error(404)
            return
        self.send_response(200)
        self.send_header('Content-Type', kind)
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    @staticmethod
    def read_file(folder, name):
        with open(os.path.join(IMAGES, folder, name), 'rb') as f:
            return f.read()


if __name__ == '__main__':
    ThreadingHTTPServer(('127.0.0.1', PORT), Handler).serve_forever()
