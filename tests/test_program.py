import os, re, socket, subprocess, time, pytest

KEY, VALUE = re.findall(r'(?:OpenSubKey\(@|GetValue\()"(.*)"', open('src/Program.cs').read())


def run(home, address, port):
    if address is not None:
        d = home / '.mono/registry/CurrentUser' / KEY.lower().replace('\\', '/')
        d.mkdir(parents=True)
        (d / 'values.xml').write_text(f'<values><value name="{VALUE}" type="string">{address}</value></values>')
    env = dict(os.environ, HOME=str(home), EMAILDEACTIVATE_DB=f'Data Source=127.0.0.1,{port};Connect Timeout=2')
    return subprocess.run(['mono', 'bin/Debug/net48/EmailDeactivate.exe'], env=env).returncode


@pytest.fixture
def port():
    with socket.socket() as s:
        s.bind(('127.0.0.1', 0))
        return s.getsockname()[1]


@pytest.fixture
def calls(port):
    p = subprocess.Popen(['python3', 'stubs/sqlserver.py', str(port)], stdout=subprocess.PIPE, text=True)
    while socket.socket().connect_ex(('127.0.0.1', port)):
        time.sleep(0.1)
    yield lambda: p.kill() or p.stdout.read()
    p.kill()


def test_registered_address_is_deactivated(tmp_path, port, calls):
    assert run(tmp_path, 'a@example.com', port) == 0
    assert calls() == 'sp_Deactivate_Email_Id @pEmailAddress=a@example.com\n'


def test_empty_address_or_missing_key_skips_database(tmp_path, port, calls):
    assert run(tmp_path / 'empty', '', port) == run(tmp_path, None, port) == 0
    assert calls() == ''


def test_unreachable_database_is_unhandled(tmp_path, port):
    assert run(tmp_path, 'a@example.com', port) != 0
