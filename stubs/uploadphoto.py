#!/usr/bin/env python3
"""Stand-in for the UploadPhoto SOAP web service, for running and testing this program here.

It is not the ERP's service. It answers SOAP 1.1 POSTs of ImportarArquivo: it checks the
Authentication header against the user, password and contract it was started with, then stores
the photo's bytes in its folder as CONTRATO/FILENAME and answers Sucesso, or answers Erro with the
reason.

    uploadphoto.py PORT FOLDER USUARIO SENHA CONTRATO
"""
import base64
import http.server
import os
import sys
import xml.etree.ElementTree as ElementTree
from xml.sax.saxutils import escape

ANSWER = ('<?xml version="1.0" encoding="utf-8"?>'
          '<soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/"><soap:Body>'
          '<ImportarArquivoResponse xmlns="http://tempuri.org/"><ImportarArquivoResult>'
          '<status>%s</status><response>%s</response>'
          '</ImportarArquivoResult></ImportarArquivoResponse></soap:Body></soap:Envelope>')


def fields(element):
    """Child elements by local name: the client may put them in any namespace."""
    return {child.tag.split('}')[-1]: child.text or '' for child in element}


def import_photo(envelope, folder, credentials):
    """Stores the photo that the request carries; returns (status, message)."""
    header = envelope.find('{*}Header/{*}Authentication')
    auth = fields(header) if header is not None else {}
    # Mono's client writes the header's fields (usuarioField) where .NET writes its properties.
    if tuple(auth.get(key, auth.get(key[0].lower() + key[1:] + 'Field')) for key in ('Usuario', 'Senha', 'contrato')) != credentials:
        return 'Erro', 'Usuário, senha ou contrato inválido.'
    request = envelope.find('{*}Body/{*}ImportarArquivo')
    if request is None:
        return 'Erro', 'Operação não suportada.'
    body = fields(request)
    name = body.get('filename', '')
    if not name or '/' in name or '\\' in name or name.startswith('.'):
        return 'Erro', 'Nome de arquivo inválido: %s' % name
    target = os.path.join(folder, credentials[2])
    os.makedirs(target, exist_ok=True)
    with open(os.path.join(target, name), 'wb') as photo:
        photo.write(base64.b64decode(body.get('fileBuffer', '')))
    return 'Sucesso', 'Arquivo %s importado.' % name


class Handler(http.server.BaseHTTPRequestHandler):
    def log_message(self, format, *args):
        pass

    def do_POST(self):
        envelope = ElementTree.fromstring(self.rfile.read(int(self.headers['Content-Length'])))
        status, message = import_photo(envelope, self.server.folder, self.server.credentials)
        answer = (ANSWER % (status, escape(message))).encode('utf-8')
        self.send_response(200)
        self.send_header('Content-Type', 'text/xml; charset=utf-8')
        self.send_header('Content-Length', str(len(answer)))
        self.end_headers()
        self.wfile.write(answer)


def main():
    port, folder = sys.argv[1:3]
    server = http.server.ThreadingHTTPServer(('127.0.0.1', int(port)), Handler)
    server.folder, server.credentials = folder, tuple(sys.argv[3:6])
    server.serve_forever()


if __name__ == '__main__':
    main()
