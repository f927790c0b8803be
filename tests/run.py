#!/usr/bin/env python3
"""Builds VelneLix, starts it under Xvfb the way README does (a fresh HOME a case) and checks what it does."""
import json
import os
import signal
import socket
import subprocess
import sys
import tempfile
import time
import traceback

ROOT = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
APP = os.path.join(ROOT, "src", "bin", "Debug", "net10.0-desktop", "VelneLix")
TERMINAL = ".config/MetaQuotes/Terminal"
FILES = TERMINAL + "/Common/Files"
MT4, MT5 = TERMINAL + "/A1/MQL4/Experts", TERMINAL + "/B2/MQL5/Experts"
MT4_SECOND = TERMINAL + "/C3/MQL4/Experts"
CALGO = ["Documents/cAlgo/Data/cBots", "Documents/cAlgo/Sources/Robots"]
MT4_BUTTON, GEAR, DOWNLOAD, REFRESH = (275, 44), (26, 394), (148, 32), (268, 32)


def free_port():
    with socket.socket() as s:
        s.bind(("127.0.0.1", 0))
        return s.getsockname()[1]


def wait_for(what, check, seconds=30):
    end = time.time() + seconds
    while time.time() < end:
        if check():
            return
        time.sleep(0.2)
    raise AssertionError("timed out waiting for " + what)


def read(path):
    with open(path) as f:
        return f.read()


class App:
    def __init__(self, dirs, **env):
        self.home = tempfile.mkdtemp(prefix="velnelix-")
        for d in dirs:
            os.makedirs(os.path.join(self.home, d))
        self.port = free_port()
        self.env = {**os.environ, "HOME": self.home, "DISPLAY": DISPLAY, "BLUETOOTH_PORT": str(self.port), **env}
        for name in ("XDG_CONFIG_HOME", "XDG_DATA_HOME"):
            self.env.pop(name, None)
        self.log = os.path.join(self.home, "out.txt")
        with open(self.log, "w") as out:
            self.proc = subprocess.Popen([APP], env=self.env, stdout=out, stderr=subprocess.STDOUT, start_new_session=True)

    def path(self, name):
        return os.path.join(self.home, name)

    def output(self):
        return read(self.log)

    def window(self):
        found = subprocess.run(["xdotool", "search", "--name", "^VelneLix$"], env=self.env, capture_output=True, text=True)
        return found.stdout.split()

    def wait_window(self):
        wait_for("the window", self.window)
        time.sleep(2)  # the window takes input only once its first layout is done

    def click(self, point):
        subprocess.run(["xdotool", "mousemove", str(point[0]), str(point[1]), "click", "1"], env=self.env, check=True)
        time.sleep(0.5)

    def send(self, text):
        """A phone at 127.0.0.2 sends text over the serial link."""
        end = time.time() + 30
        while True:
            try:
                with socket.socket() as s:
                    s.bind(("127.0.0.2", 0))
                    s.connect(("127.0.0.1", self.port))
                    s.sendall(text.encode())
                    return
            except ConnectionRefusedError:
                if time.time() > end:
                    raise
                time.sleep(0.2)

    def close(self):
        try:
            os.killpg(self.proc.pid, signal.SIGKILL)
        except ProcessLookupError:
            pass
        self.proc.wait()


def written(app, name, text):
    wait_for(text + " in " + name, lambda: os.path.exists(app.path(name)) and read(app.path(name)) == text)


def test_receives_key_text(app):
    app.wait_window()
    geometry = subprocess.run(["xdotool", "getwindowgeometry", app.window()[0]], env=app.env, capture_output=True, text=True).stdout
    assert "550x420" in geometry, geometry
    app.send("12, 34.5")
    written(app, FILES + "/MKMT5.txt", "12, 34.5\n")


def test_no_terminal_exits(app):
    app.proc.wait(timeout=60)
    assert "Notification: MT5, MT4 and cTrader none of them installed in this system" in app.output(), app.output()


def test_radio_off_exits(app):
    app.proc.wait(timeout=60)
    assert "Notification: Bluetooth is OFF, Please Switch ON Bluetooth" in app.output(), app.output()


def test_choice_holds_across_restart(app):
    app.wait_window()
    app.click(MT4_BUTTON)
    clipboard = subprocess.run(["xclip", "-o", "-selection", "clipboard"], env=app.env, capture_output=True, text=True).stdout
    assert clipboard == app.path(FILES + "/MKMT4.txt"), clipboard
    app.send("1, 2")
    written(app, FILES + "/MKMT4.txt", "1, 2\n")
    assert not os.path.exists(app.path(FILES + "/MKMT5.txt"))
    app.click(GEAR)
    app.click(REFRESH)
    app.proc.wait(timeout=30)
    app.wait_window()
    app.send("3, 4")
    written(app, FILES + "/MKMT4.txt", "3, 4\n")
    assert not os.path.exists(app.path(FILES + "/MKMT5.txt"))


def click_download(app, shown):
    app.wait_window()
    app.click(GEAR)
    app.click(DOWNLOAD)
    wait_for(shown, lambda: shown in app.output())


def download(app):
    click_download(app, "Latest Robots Downloaded")
    out = app.output()
    assert out.index("Notification: Robots Download Started") < out.index("Notification: Latest Robots Downloaded"), out
    for folder in (MT4, MT4_SECOND):
        assert read(app.path(folder + "/JalreNor.ex4")) == "ex4 robot"
    assert read(app.path(CALGO[1] + "/JalreNor.algo")) == "algo robot"


def test_download_robots(app):
    download(app)
    assert read(app.path(MT5 + "/JalreNor.ex5")) == "ex5 robot"


def test_download_skips_missing_robot(app):
    download(app)
    assert not os.path.exists(app.path(MT5 + "/JalreNor.ex5"))
    assert "Notification: Exception : Error downloading " + app.env["ROBOTS_URL"].replace("robots-missing.json", "missing.ex5") in app.output()


def test_download_list_missing_is_no_success(app):
    click_download(app, "Notification: Exception : 452-Download-Robots")
    time.sleep(1)
    assert "Latest Robots Downloaded" not in app.output(), app.output()


def serve():
    """Serves robots.json, robots-missing.json (its MT5 link names no file) and the robots on 127.0.0.1."""
    folder, port = tempfile.mkdtemp(prefix="robots-"), free_port()
    url = f"http://127.0.0.1:{port}"
    for name in ("ex4", "ex5", "algo"):
        with open(os.path.join(folder, "robot." + name), "w") as f:
            f.write(name + " robot")
    for name, mt5 in (("robots.json", "robot.ex5"), ("robots-missing.json", "missing.ex5")):
        with open(os.path.join(folder, name), "w") as f:
            json.dump({"path_mt4": url + "/robot.ex4", "path_mt5": url + "/" + mt5, "path_ctr": url + "/robot.algo"}, f)
    server = subprocess.Popen([sys.executable, "-m", "http.server", "--bind", "127.0.0.1", str(port)], cwd=folder,
                              stdout=subprocess.DEVNULL, stderr=subprocess.DEVNULL)
    wait_for("the robots' server", lambda: socket.socket().connect_ex(("127.0.0.1", port)) == 0)
    return server, url


def cases(served):
    return [
        (test_receives_key_text, [MT4, MT5, FILES], {"BLUETOOTH_PAIRED": "127.0.0.2=Test Phone"}),
        (test_no_terminal_exits, [".config"], {}),
        (test_radio_off_exits, [MT5, FILES], {"BLUETOOTH_RADIO": "Off"}),
        (test_choice_holds_across_restart, [MT4, MT5, FILES], {}),
        (test_download_robots, [MT4, MT4_SECOND, MT5, FILES] + CALGO, {"ROBOTS_URL": served + "/robots.json"}),
        (test_download_skips_missing_robot, [MT4, MT4_SECOND, MT5, FILES, CALGO[0]], {"ROBOTS_URL": served + "/robots-missing.json"}),
        (test_download_list_missing_is_no_success, [MT5, FILES], {"ROBOTS_URL": served + "/none.json"}),
    ]


def main():
    global DISPLAY
    subprocess.run(["dotnet", "build", os.path.join(ROOT, "src", "VelneLix.csproj")], check=True, stdout=subprocess.DEVNULL)
    read_fd, write_fd = os.pipe()
    xvfb = subprocess.Popen(["Xvfb", "-displayfd", str(write_fd), "-screen", "0", "1024x768x24"], pass_fds=[write_fd], stderr=subprocess.DEVNULL)
    os.close(write_fd)
    DISPLAY = ":" + os.read(read_fd, 16).decode().strip()
    server, served = serve()
    passed = failed = 0
    try:
        for test, dirs, env in cases(served):
            app = App(dirs, **env)
            try:
                test(app)
                passed += 1
                print("PASS", test.__name__)
            except Exception:
                failed += 1
                print("FAIL", test.__name__)
                traceback.print_exc()
                print(app.output())
            finally:
                app.close()
    finally:
        xvfb.terminate()
        server.terminate()
    print(f"{passed} passed, {failed} failed")
    return 1 if failed else 0


if __name__ == "__main__":
    sys.exit(main())
