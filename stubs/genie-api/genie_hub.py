#!/usr/bin/env python3
"""Stand-in for the Genie Hub API (REST) and its token endpoint, for local runs and tests.

Serves every endpoint the SELDELOR Genie API clients call, answered from a JSON data file
(hub-data.json beside this file).  Changes made by calls (update levels, media sync date, kiosk
status reset, messages opened, playlist blobs viewed, activity log, uploaded voice messages) are
kept in memory and, with --state, written to that file after each change.

usage: genie_hub.py PORT [--data FILE] [--state FILE] [--uploads DIR] [--storage CONNECTION_STRING]
With --storage the blobs listed under "blobs" in the data file are uploaded to that Blob Storage
account (the Azurite emulator) at start, since the hub owns that storage.
"""
import argparse, base64, copy, datetime, email.parser, email.policy, hashlib, hmac, json, os, re
import secrets, sys, threading, urllib.parse, urllib.request
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

HERE = os.path.dirname(os.path.abspath(__file__))
LOCK = threading.Lock()


def now():
    return datetime.datetime.now(datetime.timezone.utc).isoformat()


class NotFound(Exception):
    pass


class Hub:
    def __init__(self, data, state_file, uploads):
        self.data, self.state_file, self.uploads, self.tokens = data, state_file, uploads, set()

    def save(self):
        if self.state_file:
            with open(self.state_file, 'w') as f:
                json.dump(self.data, f, indent=1)

    def find(self, collection, key, value):
        for item in self.data[collection]:
            if str(item[key]).lower() == str(value).lower():
                return item
        raise NotFound(f'{collection} {value}')

    def kiosk(self, kiosk_id):
        return self.find('kiosks', 'Id', kiosk_id)

    def user(self, user_id):
        return self.find('users', 'Id', user_id)

    def token(self, body):
        for c in self.data['clients']:
            if c['client_id'] == body.get('client_id') and c['client_secret'] == body.get('client_secret'):
                token = secrets.token_hex(16)
                self.tokens.add(token)
                return {'access_token': token, 'expires_in': str(self.data['tokenLifetimeSeconds'])}
        return None

    def messages(self, resident_id, last):
        per_user = {}
        result = []
        for m in sorted(self.data['messages'], key=lambda m: m['CreateDate'], reverse=True):
            if m['ResidentId'] != resident_id or per_user.get(m['UserId'], 0) >= last:
                continue
            per_user[m['UserId']] = per_user.get(m['UserId'], 0) + 1
            u = self.user(m['UserId'])
            result.append(dict(m, Username=u['Name'], UserNickname=u['Nickname'], UserPicture=u['Picture'],
                               UserPictureLarge=u['Picture']))
        return result

    def playlists(self, resident_id):
        return [p for p in self.data['playlists'] if p['ResidentId'] == resident_id]

    def users(self, resident):
        return [self.user(u) for u in resident['UserIds']]

    def route(self, method, path, query, body, files):
        """Returns the JSON answer of one API call; raises NotFound for unknown ids."""
        p = [urllib.parse.unquote(s) for s in path.strip('/').split('/')]
        if p and p[0].lower() == 'api':
            p = p[1:]
        low = [s.lower() for s in p]
        d = self.data
        if low[:2] == ['geniekiosk', 'activate']:
            r = self.find('residents', 'Id', int(p[4]))
            last = int(query.get('messagesPerUser', ['5'])[0])
            r.setdefault('Activities', []).append({'ActivityType': 1, 'ActivationMethod': int(p[2]), 'Date': now()})
            self.save()
            return {'ResidentActivated': True, 'Messages': self.messages(r['Id'], last), 'Users': self.users(r),
                    'Playlists': self.playlists(r['Id']), 'PhoneBookUserIds': r['PhoneBookUserIds']}
        if low == ['geniekiosk', 'startup'] and method == 'PUT':
            k = self.find('kiosks', 'MachineName', body['MachineName'])
            k['LastStartup'] = body
            self.save()
            kiosk = {n: v for n, v in k.items() if n not in d['kioskHubFields']}
            kiosk['ResidentProfiles'] = [{'ResidentId': r['Id'], 'KeyCardId': r['KeyCardId'], 'Name': r['Name'],
                                          'LanguageCode': r['LanguageCode'],
                                          'ResidentPictureFileName': f"resident/{r['Id']}/picture/resident.jpg"}
                                         for r in d['residents'] if r['KioskId'] == k['Id']]
            return {'Kiosk': kiosk}
        if low[:2] == ['geniekiosk', 'machine']:
            k = self.find('kiosks', 'MachineName', p[2])
            return {'KioskId': k['Id'], 'SyncDate': k['MediaSyncDate']}
        if low[0] == 'geniesync':
            if low[1] == 'assets':
                return {'Assets': d['assets']}
            k = self.kiosk(p[2])
            if low[3] == 'status':
                return {'IsModified': k['IsModified'], 'ModifiedResidentIds': k['ModifiedResidentIds']}
            if low[3] == 'media':
                return {'Media': k['Media'], 'UserPictures': d['userPictures'],
                        'ResidentPictureIds': [r['Id'] for r in d['residents'] if r['KioskId'] == k['Id']]}
            if low[3] == 'reset':
                k.update(IsModified=False, ModifiedResidentIds=[], LastStatusReset=now())
                self.save()
                return {}
        if low[0] == 'kiosks':
            if low[1] == 'machine':
                k = self.find('kiosks', 'MachineName', p[2])
                return {'Id': k['Id'], 'UpdateLevels': k['PendingUpdateLevels']}
            k = self.kiosk(p[1])
            if low[2] == 'mediasyncdate':
                k['MediaSyncDate'] = now()
            elif low[2] == 'update-level' and method == 'PUT':
                level = int(p[3])
                k['PendingUpdateLevels'] = [lv for lv in k['PendingUpdateLevels'] if lv != level]
                k['InstalledUpdateLevels'].append(level)
            else:
                raise NotFound(path)
            self.save()
            return {}
        if low[0] == 'messages':
            if low[1] == 'resident':
                r = self.find('residents', 'Id', int(p[2]))
                return {'Messages': self.messages(r['Id'], int(query.get('last', ['5'])[0]))}
            if low[1] == 'log':
                self.find('messages', 'Id', int(p[2]))['IsOpened'] = True
                self.save()
                return {}
            if low[1:] == ['upload', 'voice-message'] and method == 'POST':
                r = self.find('residents', 'Id', int(body['residentId']))
                self.user(body['userId'])
                os.makedirs(self.uploads, exist_ok=True)
                name = os.path.basename(body.get('voiceFilename') or files['file'][0])
                with open(os.path.join(self.uploads, name), 'wb') as f:
                    f.write(files['file'][1])
                d['uploadedVoiceMessages'].append(dict(body, ResidentId=r['Id'], StoredFile=name, Date=now()))
                self.save()
                return {}
        if low[:2] == ['residentplaylistblobs', 'log']:
            blob_id = int(p[2])
            for pl in d['playlists']:
                for b in pl['PlaylistBlobs']:
                    if b['Id'] == blob_id:
                        b['LastViewDate'] = now()
                        self.save()
                        return {}
            raise NotFound(path)
        if low[:2] == ['residentplaylists', 'resident']:
            return {'Playlists': self.playlists(self.find('residents', 'Id', int(p[2]))['Id'])}
        if low[0] == 'residents':
            r = self.find('residents', 'Id', int(p[1]))
            if low[2:] == ['picture', 'base64']:
                size = query.get('size', ['medium'])[0]
                name = r['Pictures'].get(size)
                if not name:
                    return None
                with open(os.path.join(HERE, 'files', name), 'rb') as f:
                    return base64.b64encode(f.read()).decode()
            if low[2] == 'log-activity' and method == 'POST':
                r.setdefault('Activities', []).append({'ActivityType': int(p[4]), 'Data': body, 'Date': now()})
                self.save()
                return {}
        if low[:2] == ['users', 'resident']:
            return {'Users': self.users(self.find('residents', 'Id', int(p[2])))}
        raise NotFound(path)


def upload_blobs(data, connection_string):
    """Puts the data file's blobs into Blob Storage (Shared Key auth, REST API)."""
    cs = dict(part.split('=', 1) for part in connection_string.split(';') if part)
    account, key = cs['AccountName'], base64.b64decode(cs['AccountKey'])
    endpoint = cs['BlobEndpoint'].rstrip('/')
    resource_root = urllib.parse.urlparse(endpoint).path

    def call(method, path, query, content=b'', headers=None):
        headers = dict(headers or {}, **{'Content-Type': 'application/octet-stream', 'x-ms-date': datetime.datetime.utcnow().strftime('%a, %d %b %Y %H:%M:%S GMT'),
                                         'x-ms-version': '2021-08-06'})
        xms = ''.join(f'{k}:{v}\n' for k, v in sorted(headers.items()) if k.startswith('x-ms-'))
        canon = f'/{account}{resource_root}/{urllib.parse.quote(path)}' + ''.join(f'\n{k}:{v}' for k, v in sorted(query.items()))
        length = str(len(content)) if content else ''
        to_sign = f'{method}\n\n\n{length}\n\n{headers["Content-Type"]}\n\n\n\n\n\n\n{xms}{canon}'
        sig = base64.b64encode(hmac.new(key, to_sign.encode(), hashlib.sha256).digest()).decode()
        headers['Authorization'] = f'SharedKey {account}:{sig}'
        url = f'{endpoint}/{urllib.parse.quote(path)}' + ('?' + urllib.parse.urlencode(query) if query else '')
        try:
            urllib.request.urlopen(urllib.request.Request(url, data=content, method=method, headers=headers))
        except urllib.error.HTTPError as e:
            if e.code != 409:  # container already exists
                raise

    for container in sorted({b.split('/', 1)[0] for b in data['blobs']}):
        call('PUT', container, {'restype': 'container'})
    for blob, local in data['blobs'].items():
        with open(os.path.join(HERE, 'files', local), 'rb') as f:
            content = f.read()
        call('PUT', blob, {}, content, {'x-ms-blob-type': 'BlockBlob'})


def main():
    ap = argparse.ArgumentParser()
    ap.add_argument('port', type=int)
    ap.add_argument('--data', default=os.path.join(HERE, 'hub-data.json'))
    ap.add_argument('--state')
    ap.add_argument('--uploads', default='hub-uploads')
    ap.add_argument('--storage')
    args = ap.parse_args()
    with open(args.data) as f:
        hub = Hub(json.load(f), args.state, args.uploads)
    hub.save()
    if args.storage:
        upload_blobs(hub.data, args.storage)

    class Handler(BaseHTTPRequestHandler):
        def answer(self, code, obj):
            payload = b'' if obj is None and code != 200 else json.dumps(obj).encode()
            self.send_response(code)
            self.send_header('Content-Type', 'application/json')
            self.send_header('Content-Length', str(len(payload)))
            self.end_headers()
            self.wfile.write(payload)

        def handle_any(self):
            url = urllib.parse.urlparse(self.path)
            raw = self.rfile.read(int(self.headers.get('Content-Length') or 0))
            body, files = {}, {}
            ctype = self.headers.get('Content-Type', '')
            if ctype.startswith('multipart/form-data'):
                msg = email.parser.BytesParser(policy=email.policy.HTTP).parsebytes(
                    b'Content-Type: ' + ctype.encode() + b'\r\n\r\n' + raw)
                for part in msg.iter_parts():
                    name = part.get_param('name', header='content-disposition')
                    if part.get_filename():
                        files[name] = (part.get_filename(), part.get_payload(decode=True))
                    else:
                        body[name] = part.get_payload(decode=True).decode()
            elif raw:
                body = json.loads(raw)
            with LOCK:
                if url.path.rstrip('/').lower().endswith('/token') or url.path.lower() == 'token':
                    token = hub.token(body) if self.command == 'POST' else None
                    return self.answer(200, token) if token else self.answer(401, {'error': 'access_denied'})
                auth = self.headers.get('Authorization', '')
                if not auth.startswith('Bearer ') or auth[7:] not in hub.tokens:
                    return self.answer(401, {'message': 'Unauthorized'})
                try:
                    return self.answer(200, hub.route(self.command, url.path, urllib.parse.parse_qs(url.query), body, files))
                except (NotFound, KeyError, IndexError, ValueError) as e:
                    return self.answer(404, {'ErrorMessage': f'Not found: {e}', 'ErrorSeverity': 1})

        do_GET = do_PUT = do_POST = handle_any

        def log_message(self, fmt, *a):
            sys.stderr.write('genie-hub: ' + fmt % a + '\n')

    server = ThreadingHTTPServer(('127.0.0.1', args.port), Handler)
    print(f'Genie Hub API stand-in listening on http://127.0.0.1:{args.port}/api/', flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
