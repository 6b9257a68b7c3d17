#!/usr/bin/env python3
# Stand-in for the game's release channel (its update server, not rebuilt here), publishing side:
# writes CHANNEL_DIR/releases/Crowbound-VERSION.zip with the four files of GameUpdater.FileNames
# and CHANNEL_DIR/latest.json, the manifest signed with stubs/release-key.pem, whose public half is
# the launcher's embedded key. Usage: publish.py VERSION GAME_EXE CHANNEL_DIR
import base64, hashlib, json, os, subprocess, sys, zipfile

version, game, channel = sys.argv[1:4]
os.makedirs(os.path.join(channel, "releases"), exist_ok=True)
archive = os.path.join(channel, "releases", "Crowbound-%s.zip" % version)
with zipfile.ZipFile(archive, "w", zipfile.ZIP_DEFLATED) as release:
    release.write(game, "Crowbound.exe")
    for name in ("Crowbound.pck", "Godot-LICENSE.txt", "Godot-COPYRIGHT.txt"):
        release.writestr(name, "Placeholder for %s, release %s\n" % (name, version))
with open(archive, "rb") as stream:
    data = stream.read()
payload = json.dumps({"format": 1, "version": version, "size": len(data),
                      "sha256": hashlib.sha256(data).hexdigest(), "server": "wss://localhost:8443/casual"}).encode()
# RSA PKCS#1 v1.5 over SHA-256 of the raw payload bytes, as GameUpdater.VerifyManifest checks it.
key = os.path.join(os.path.dirname(os.path.abspath(__file__)), "release-key.pem")
signature = subprocess.run(["openssl", "dgst", "-sha256", "-sign", key], input=payload,
                           capture_output=True, check=True).stdout
with open(os.path.join(channel, "latest.json"), "w") as manifest:
    json.dump({"payload": base64.b64encode(payload).decode(), "signature": base64.b64encode(signature).decode()}, manifest)
print("Canal de lançamento (stand-in): versão %s publicada" % version, flush=True)
