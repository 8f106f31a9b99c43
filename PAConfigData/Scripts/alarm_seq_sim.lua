-- Simulates an alarm tone sequence. A sequence is a Lua script that calls
--   tone(frequency_hz, duration_ms)   and   pause(duration_ms)
-- (loops and variables allowed). test_seq(sequence) returns the simulated steps as text, or nil
-- and the error.
local M = {}

local MAX_STEPS = 10000

function M.test_seq(sequence)
  local steps, total = {}, 0
  local function add(text, ms)
    if type(ms) ~= "number" or ms <= 0 then
      error("duration must be a positive number of milliseconds", 3)
    end
    if #steps >= MAX_STEPS then error("sequence has more than " .. MAX_STEPS .. " steps", 3) end
    steps[#steps + 1] = string.format("%8d ms  %s, %d ms", total, text, ms)
    total = total + ms
  end
  local env = {
    tone = function(hz, ms)
      if type(hz) ~= "number" or hz < 20 or hz > 20000 then
        error("frequency must be between 20 and 20000 Hz", 2)
      end
      add(string.format("tone %g Hz", hz), ms)
    end,
    pause = function(ms) add("pause", ms) end,
    math = math,
  }
  local chunk, err = load(tostring(sequence), "sequence", "t", env)
  if not chunk then
    return nil, err
  end
  debug.sethook(function() error("sequence runs too long", 2) end, "", 10000000)
  local ok, runerr = pcall(chunk)
  debug.sethook()
  if not ok then
    return nil, tostring(runerr)
  end
  if #steps == 0 then
    return nil, "sequence plays nothing"
  end
  steps[#steps + 1] = string.format("total %d ms in %d steps", total, #steps)
  return table.concat(steps, "\n")
end

return M
