// The client in chromium: dragging an event and double-clicking a slot post back and change the grid.
const test = require('node:test');
const assert = require('node:assert');
const { spawn } = require('node:child_process');
const { chromium } = require('playwright-core');

const d = new Date(), pad = (n) => String(n).padStart(2, '0');
const url = 'http://127.0.0.1:8181/Lists/Calendar/calendar.aspx?CalendarPeriod=week&CalendarDate='
  + `${pad(d.getMonth() + 1)}/${pad(d.getDate())}/${d.getFullYear()}`;

test('drag and add an event in the week view', { timeout: 300000 }, async (t) => {
  const site = spawn(`${__dirname}/../../example/run`, ['8181'], { detached: true, stdio: 'ignore' });
  t.after(() => process.kill(-site.pid, 'SIGTERM'));
  for (let i = 0; !(await fetch(url).then((r) => r.ok, () => false)); i++) {
    assert.ok(i < 180 && site.exitCode === null, 'example site not up');
    await new Promise((r) => setTimeout(r, 1000));
  }

  const browser = await chromium.launch({ executablePath: '/usr/bin/chromium',
    args: ['--headless', '--no-sandbox', '--disable-gpu', '--disable-background-networking',
      '--disable-component-update', '--no-first-run'] });
  t.after(() => browser.close());
  // tall: 10:00 and 16:00 both on screen
  const page = await browser.newPage({ viewport: { width: 1280, height: 1600 } });
  const errors = [];
  page.on('pageerror', (e) => errors.push(e.message));
  page.on('console', (m) => m.type() === 'error' && !/favicon/.test(m.location().url) && errors.push(m.text()));
  page.on('dialog', (dlg) => { errors.push(dlg.message()); dlg.dismiss(); });
  // runs an action that reloads the page; waits for the client
  const reload = async (action) => {
    const loaded = page.waitForEvent('load');
    await action();
    await loaded;
    await page.locator('.abCalEvent').first().waitFor();
  };
  // grid row 0 is all-day, then one row a half hour from 00:00
  const slot = (hour, col) => page.locator('table.ms-cal-grid tr').nth(1 + hour * 2).locator('td').nth(col);

  await page.goto(url);
  await reload(() => page.getByText('Enable CalendarPro').click());

  // (1) drag "Team meeting" from 10:00 to 16:00 of its day
  const event = page.getByRole('link', { name: 'Team meeting' });
  const col = await event.evaluate((a) => a.closest('td').cellIndex);
  const from = await event.boundingBox(), to = await slot(16, col).boundingBox();
  await page.mouse.move(from.x + from.width / 2, from.y + from.height / 2);
  await page.mouse.down();
  await page.mouse.move(to.x + to.width / 2, to.y + to.height / 2, { steps: 10 });
  await reload(() => page.mouse.up());
  assert.match(await slot(16, col).innerText(), /Team meeting/);
  assert.doesNotMatch(await slot(10, col).innerText(), /Team meeting/);

  // (2) double-click the empty 08:00 slot, type a title, press Enter
  await slot(8, col).dblclick();
  await page.keyboard.type('Coffee with Ann');
  await reload(() => page.keyboard.press('Enter'));
  assert.match(await slot(8, col).innerText(), /Coffee with Ann/);

  assert.deepStrictEqual(errors, []);
});
